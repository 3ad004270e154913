/*
 * Pure functions for pulse animation and radial alpha masks, taking x and y in a normalised space
 * where radius 1 is the outer edge. Progress from PulseProgress feeds PulseScale and PulseOpacity.
 */
using System;
namespace HuntersInstinct
{
    public static class HuntersInstinctVisuals
    {
        public static float PulseProgress(float time, int targetId)
        {
            uint unsignedTargetId = unchecked((uint)targetId);
            // The unsigned cast keeps negative ids in range, and mod 997 offsets each target's
            // pulse within the cycle.
            int phase = (int)(unsignedTargetId % 997u);
            double cadence = time + phase / 997.0;
            // Taking the fractional part repeats the pulse once per unit of time.
            return (float)(cadence - Math.Floor(cadence));
        }
        public static float PulseScale(float progress)
        {
            return 1f - 0.45f * progress;
        }
        public static float PulseOpacity(float progress)
        {
            if (progress <= 0f || progress >= 1f)
                return 0f;
            double sine = Math.Sin(Math.PI * progress);
            return (float)(0.42 * sine * sine);
        }
        /// <summary>
        /// A soft ring peaking near radius 0.8 that is zero inside 0.55 and from 1 outward, with
        /// linear edges 0.08 wide.
        /// </summary>
        public static float PulseRingAlpha(float x, float y)
        {
            double r = Math.Sqrt(x * x + y * y);
            if (r <= 0.55 || r >= 1.0) return 0f;
            double edge = Math.Min(1.0, Math.Min((r - 0.55) / 0.08, (1.0 - r) / 0.08));
            return (float)(Math.Exp(-Math.Pow((r - 0.8) / 0.09, 2.0)) * edge);
        }
        public static float AuraAlpha(float x, float y)
        {
            double r = Math.Sqrt(x * x + y * y);
            if (r >= 1.0) return 0f;
            // A sharp band and a wider faint mist, both centred at radius 0.48, then faded to zero
            // over the last sixth of the radius.
            double edge = Math.Exp(-Math.Pow((r - 0.48) / 0.13, 2.0)) * 0.72;
            double mist = Math.Exp(-Math.Pow((r - 0.48) / 0.23, 2.0)) * 0.12;
            return (float)Math.Max(0, Math.Min(1, (edge + mist) * Math.Min(1.0, (1.0 - r) * 6.0)));
        }
    }
}
