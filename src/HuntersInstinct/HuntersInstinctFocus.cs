/*
 * Builds a focus value from 0 to 1 while active, drops it to zero when inactive, and reports when
 * it is full.
 */
using System;

namespace HuntersInstinct
{
    internal sealed class HuntersInstinctFocus
    {
        internal float Progress { get; private set; }

        internal bool Advance(bool active, float dt, float duration)
        {
            if (!active)
            {
                Progress = 0f;
                return false;
            }
            // Duration is floored at 0.1; with dt 0.5 and duration 2, each call adds 0.25.
            Progress = Math.Min(1f, Progress + Math.Max(0f, dt) / Math.Max(0.1f, duration));
            return Progress >= 1f;
        }
        internal void Reset() => Progress = 0f;
    }
}
