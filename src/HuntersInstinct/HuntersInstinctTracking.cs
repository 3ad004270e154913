namespace HuntersInstinct
{
    internal sealed class HuntersInstinctTracking
    {
        private float _expiresAt;
        private bool _wasFleeing;
        internal bool Update(float now, float duration, bool detected, bool fleeing, bool withinRange = false)
        {
            bool _active = now < _expiresAt;
            if (detected || (_active && (withinRange || (fleeing && !_wasFleeing))))
            {
                _expiresAt = now + duration;
                _active = true;
            }
            _wasFleeing = fleeing;
            return _active;
        }
    }
}
