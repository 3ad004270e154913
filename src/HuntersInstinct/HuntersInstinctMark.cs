/*
 * Pairs an expiry time with a fade phase. Refresh moves the expiry forward, and Tick fades in
 * before expiry and out afterwards.
 */
namespace HuntersInstinct
{
    /// <summary>
    /// Tracks one target's charge-release lifetime.
    /// </summary>
    internal sealed class HuntersInstinctMark
    {
        private float _expiresAt;
        internal float Phase { get; private set; }
        internal void Refresh(float now, float duration) => _expiresAt = now + duration;

        internal bool Tick(float now, float dt, float fadeIn, float fadeOut)
        {
            bool active = now < _expiresAt;
            Phase = HuntersInstinctRules.StepFade(Phase, active, dt, fadeIn, fadeOut);
            // Still true after expiry until the phase has faded back to zero.
            return active || Phase > 0f;
        }
    }
}
