/*
 * Keeps a target tracked until an expiry time. Detection always renews it, and while it is still
 * active, being within range or newly starting to flee renews it too.
 */
namespace HuntersInstinct
{
    internal sealed class HuntersInstinctTracking
    {
        private float _expiresAt;
        private bool _wasFleeing;
        internal bool Update(float now, float duration, bool detected, bool fleeing, bool withinRange = false)
        {
            bool active = now < _expiresAt;
            if (detected || (active && (withinRange || (fleeing && !_wasFleeing))))
            {
                _expiresAt = now + duration;
                active = true;
            }
            // Remembering the last flag means only the switch into fleeing renews, not staying
            // fled.
            _wasFleeing = fleeing;
            return active;
        }
    }
}
