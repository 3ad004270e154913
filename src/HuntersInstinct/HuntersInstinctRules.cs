/*
 * Stateless rules for classifying creatures, deciding detection and reward, picking footprint
 * shapes, and scaling reach, stamina rate and fade opacity. No state is shared, so calls may come
 * in any order.
 */
using System;

namespace HuntersInstinct
{
    public static class HuntersInstinctRules
    {
        public enum Kind
        {
            Ignore,
            Passive,
            Hostile
        }
        public readonly struct FootprintStyle
        {
            public readonly int Shape;
            public readonly float Size;
            public FootprintStyle(int shape, float size)
            {
                Shape = shape;
                Size = size;
            }
        }
        /// <summary>
        /// Names are compared in lowercase; unlisted or null names get shape 1 at size 0.32.
        /// </summary>
        public static FootprintStyle GetFootprintStyle(string prefab)
        {
            switch ((prefab ?? "").ToLowerInvariant())
            {
                case "boar":
                    return new FootprintStyle(0, 0.30f);
                case "deer":
                    return new FootprintStyle(0, 0.32f);
                case "wolf":
                    return new FootprintStyle(1, 0.36f);
                case "hare":
                    return new FootprintStyle(2, 0.24f);
                case "neck":
                    return new FootprintStyle(3, 0.25f);
                case "hen":
                case "chicken":
                    return new FootprintStyle(3, 0.22f);
                case "bear":
                case "bjorn":
                    return new FootprintStyle(1, 0.60f);
                default:
                    return new FootprintStyle(1, 0.32f);
            }
        }

        /// <summary>
        /// A recognised format overrides the prefab; null, "Auto" or any other text falls back to
        /// the prefab lookup.
        /// </summary>
        public static FootprintStyle GetFootprintStyle(string prefab, string format)
        {
            switch ((format ?? "Auto").Trim().ToLowerInvariant())
            {
                case "hooves":
                    return new FootprintStyle(0, 0.32f);
                case "paws":
                    return new FootprintStyle(1, 0.36f);
                case "bird":
                    return new FootprintStyle(3, 0.22f);
                case "claws":
                    return new FootprintStyle(2, 0.30f);
                default:
                    return GetFootprintStyle(prefab);
            }
        }
        public static bool CanTrackCreature(bool excluded, bool tamed, bool trackTamed)
        {
            return !excluded && (!tamed || trackTamed);
        }
        /// <summary>
        /// Rewards need trackability, and tamed creatures also need tamedExperience.
        /// </summary>
        public static bool CanRewardCreature(bool excluded, bool tamed, bool trackTamed, bool tamedExperience)
        {
            return CanTrackCreature(excluded, tamed, trackTamed) && (!tamed || tamedExperience);
        }
        /// <summary>
        /// Priority is featherFalling, then crouching, then running, else walk; the result is never
        /// below 0.1.
        /// </summary>
        public static float PostureMultiplier(bool crouching, bool running, float crouch, float walk, float run,
            bool featherFalling = false, float featherFall = 4f)
        {
            return Math.Max(0.1f, featherFalling ? featherFall : (crouching ? crouch : (running ? run : walk)));
        }
        /// <summary>
        /// Range is floored at 1. Distance 0 gives 1, and distance at or beyond range gives 0.5.
        /// </summary>
        public static float AuraDistanceScale(float distance, float range)
        {
            float normalized = Math.Max(0f, Math.Min(1f, distance / Math.Max(1f, range)));
            return 1f - 0.5f * normalized;
        }
        /// <summary>
        /// Invalid means Ignore; any animal AI counts as Passive even if flagged enemy.
        /// </summary>
        public static Kind Classify(bool valid, bool animalAI, bool enemy)
        {
            return valid ? (animalAI || !enemy ? Kind.Passive : Kind.Hostile) : Kind.Ignore;
        }
        /// <summary>
        /// Hostile kinds are always detectable, Passive ones only when driven by animal AI.
        /// </summary>
        public static bool CanDetectWithInstinct(Kind kind, bool animalAI)
        {
            return kind != Kind.Ignore && (kind == Kind.Hostile || animalAI);
        }
        /// <summary>
        /// NaN, infinite or negative inputs are rejected. Range is clamped to 1..100 and compared
        /// squared, so range 150 becomes 100 and distanceSquared 9000 passes.
        /// </summary>
        public static bool CanDetectPlayer(bool enabled, bool self, bool dead, float level, int minimumLevel,
            float distanceSquared, float range, bool onlyPvp, bool pvp)
        {
            if (!enabled || self || dead || level < minimumLevel || (onlyPvp && !pvp))
                return false;
            if (float.IsNaN(distanceSquared) || float.IsInfinity(distanceSquared) || distanceSquared < 0f)
                return false;
            if (float.IsNaN(range) || float.IsInfinity(range))
                return false;
            range = Math.Max(1f, Math.Min(100f, range));
            return distanceSquared <= range * range;
        }
        public static bool ShouldSample(bool charging, bool hasActiveTrails)
        {
            return charging || hasActiveTrails;
        }
        /// <summary>
        /// Level is clamped to 0..100. If maximum is below minimum, minimum is returned; level 50
        /// between 10 and 30 gives 20.
        /// </summary>
        public static float Reach(float level, float minimum, float maximum)
        {
            float t = Math.Max(0f, Math.Min(100f, level)) / 100f;
            return minimum + (Math.Max(minimum, maximum) - minimum) * t;
        }
        /// <summary>
        /// Quadratic falloff: at half the lifetime with visibility 1, the result is 0.25.
        /// </summary>
        public static float Opacity(float age, float lifetime, float visibility)
        {
            float remaining = Math.Max(0f, Math.Min(1f, 1f - age / Math.Max(0.1f, lifetime)));
            return remaining * remaining * Math.Max(0f, Math.Min(1f, visibility));
        }
        /// <summary>
        /// Runs from initial at level 0 to final at level 100, with final capped at initial so the
        /// rate never rises; initial 10, final 4 and level 50 give 7.
        /// </summary>
        public static float StaminaRate(float level, float initial, float final)
        {
            float high = Math.Max(0f, initial);
            float low = Math.Min(high, Math.Max(0f, final));
            float normalized = Math.Max(0f, Math.Min(100f, level)) / 100f;
            return high + (low - high) * normalized;
        }
        /// <summary>
        /// Fade times are floored at 0.05 to avoid dividing by zero, and the incoming phase is
        /// clamped to 0..1.
        /// </summary>
        public static float StepFade(float current, bool active, float dt, float fadeIn, float fadeOut)
        {
            current = Math.Max(0f, Math.Min(1f, current));
            float step = Math.Max(0f, dt) / Math.Max(0.05f, active ? fadeIn : fadeOut);
            return active ? Math.Min(1f, current + step) : Math.Max(0f, current - step);
        }
        /// <summary>
        /// Smoothstep curve: 0.5 maps to 0.5, and 0.25 maps to about 0.16.
        /// </summary>
        public static float SmoothFade(float phase)
        {
            phase = Math.Max(0f, Math.Min(1f, phase));
            return phase * phase * (3f - 2f * phase);
        }

        /// <summary>
        /// Multiplies the quadratic fade-out by a smoothstep fade-in; with fadeIn 0.5, age 0.25
        /// halves the opacity.
        /// </summary>
        public static float FootprintOpacity(float age, float lifetime, float visibility, float fadeIn)
        {
            return Opacity(age, lifetime, visibility)
                * SmoothFade(age / Math.Max(0.05f, fadeIn));
        }
    }
}
