/*
 * Decides each tick whether a held ability stays active and what stamina it charges. After a
 * denial or a stamina shortfall it stays off until the input is released, which clears the latch.
 */
using System;
namespace HuntersInstinct
{
    /// <summary>Stops charging as soon as stamina cannot pay a sampling interval.</summary>
    public sealed class HuntersInstinctActivation
    {
        public struct Result
        {
            public bool Active;
            public float StaminaCost;
        }

        private bool _releaseRequired;
        internal bool RequiresRelease => _releaseRequired;

        public Result Tick(bool held, bool allowed, float available, float rate, float dt, float worldMultiplier)
        {
            if (!held)
            {
                _releaseRequired = false;
                return default;
            }
            if (!allowed)
            {
                _releaseRequired = true;
                return default;
            }
            if (_releaseRequired || dt <= 0f)
                return default;

            float cost = Math.Max(0f, rate) * dt;
            float chargedCost = cost * Math.Max(0f, worldMultiplier);
            if (chargedCost > 0f && available < chargedCost)
            {
                _releaseRequired = true;
                return default;
            }
            // StaminaCost is the unmultiplied cost, and worldMultiplier only decides whether
            // payment is checked: rate 10, dt 0.1 and multiplier 0 give Active with cost 0, while
            // multiplier 2 requires 2 available but reports cost 1.
            return new Result { Active = true, StaminaCost = chargedCost > 0f ? cost : 0f };
        }

        public void Reset() => _releaseRequired = false;
    }
}
