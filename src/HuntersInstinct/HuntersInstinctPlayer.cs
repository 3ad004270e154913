/*
 * Drives the instinct feature for the local player once per frame. When there is no living local
 * player, or the mod is disabled, the session is cleared; a different player instance starts a new
 * session. On a throttled interval it reads the tracking skill level and turns it into reaches,
 * durations and a stamina rate from configured start/end pairs. Each frame it ticks activation,
 * advances focus scaled by posture, charges stamina, refreshes mark eligibility on its own timer
 * and samples characters for trails and targets. Trails fade every frame.
 */
using UnityEngine;

namespace HuntersInstinct
{
    public sealed partial class HuntersInstinctPlugin
    {
        private void Update()
        {
            Player player = Player.m_localPlayer;
            // The early return skips every later step, fading included, so the session must be
            // cleared first.
            if (!player || player.IsDead() || !_modEnabled.Value)
            {
                ClearSession();
                return;
            }
            if (_activePlayer != player)
            {
                // The new session records its origin, holds the first experience grant back for 5
                // seconds and zeroes the sample and trail-resource timers so both can run on the
                // first eligible frame.
                ClearSession();
                _activePlayer = player;
                _trainingOrigin = player.transform.position;
                _nextExperience = Time.time + 5f;
                _nextSample = 0f;
                _nextTrailResourceAttempt = 0f;
            }

            float now = Time.time;
            bool keyNow = _activationKey.Value != KeyCode.None && Input.GetKey(_activationKey.Value);
            // This is false when the window is unfocused, time is paused, there is no HUD or the
            // player is not taking input.
            bool gameplayReady = Application.isFocused && Time.timeScale > 0f && Hud.instance && player.TakeInput();
            bool sample = HuntersInstinctRules.ShouldSample(
                    keyNow && gameplayReady && !_activation.RequiresRelease, _trails.Count > 0)
                && now >= _nextSample;
            if (sample)
            {
                // The next sample is scheduled before the skills check, so a missing skills
                // component waits a full interval before it is retried.
                _nextSample = now + TargetScanInterval;
                Skills skills = player.GetSkills();
                if (!skills) return;
                float level = skills.GetSkillLevel(TrackingSkill);
                _trackingLevel = level;
                _trackReach = HuntersInstinctRules.Reach(level, _trackRangeStart.Value, _trackRangeEnd.Value);
                _instinctReach = HuntersInstinctRules.Reach(level, _instinctRangeStart.Value, _instinctRangeEnd.Value);
                _focusDuration = HuntersInstinctRules.StaminaRate(level, _focusStart.Value, _focusEnd.Value);
                _auraLifetime = HuntersInstinctRules.Reach(level, _auraLifeStart.Value, _auraLifeEnd.Value);
                _trackingDuration = HuntersInstinctRules.Reach(level, _trackingStart.Value, _trackingEnd.Value);
                _trailLifetime = HuntersInstinctRules.Reach(level, _trailLifeStart.Value, _trailLifeEnd.Value);
                _staminaPerSecond = HuntersInstinctRules.StaminaRate(level, _staminaStart.Value, _staminaEnd.Value);
            }
            HuntersInstinctActivation.Result result = _activation.Tick(keyNow, gameplayReady, player.GetStamina(),
                _staminaPerSecond, Time.deltaTime, Game.m_staminaRate);

            bool wasTracking = _trackingActive;
            float posture = HuntersInstinctRules.PostureMultiplier(player.IsCrouching(),
                player.IsRunning(),
                _crouchingMultiplier.Value, _walkingMultiplier.Value, _runningMultiplier.Value,
                IsFeatherFalling(player), _featherFallMultiplier.Value);
            // Posture scales the focus duration. The rising edge of tracking is detected against
            // wasTracking so that a snapshot is taken on the first tracking frame, even between
            // samples.
            _trackingActive = _focus.Advance(result.Active, Time.deltaTime, _focusDuration * posture);
            bool trackingStarted = _trackingActive && !wasTracking;
            // Progress is copied only while active, so the bar keeps its last value while it fades
            // out.
            if (result.Active) _focusBarProgress = _focus.Progress;
            _focusBarAlpha = HuntersInstinctRules.StepFade(_focusBarAlpha, result.Active && !_trackingActive, Time.unscaledDeltaTime,
                FadeInSeconds, FadeOutSeconds);
            UpdateFocusLabel();
            if (result.StaminaCost > 0) player.UseStamina(result.StaminaCost);
            bool eligibilityChanged = now >= _nextEligibilityCheck;
            if (eligibilityChanged)
            {
                _nextEligibilityCheck = now + TargetScanInterval;
                RefreshMarkEligibility();
                // While marks exist, the level is refreshed here without recomputing the reaches.
                if (_instinctTargets.Count > 0) _trackingLevel = player.GetSkills().GetSkillLevel(TrackingSkill);
            }
            UpdateInstinctMarks(now, eligibilityChanged);
            if (_trailsEnabled.Value && (result.Active || _trails.Count > 0)) EnsureTrailResources(now);
            if (sample || trackingStarted)
            {
                _characterSnapshot.Clear();
                // One list is cleared and refilled, so the trail and target passes see the same
                // set of characters.
                _characterSnapshot.AddRange(Character.GetAllCharacters());
                SampleTrails(now, _characterSnapshot);
                if (_trackingActive)
                {
                    SampleInstinctTargets(_characterSnapshot);
                    TrainTracking(now);
                }
            }
            FadeTrails(now);
        }

        private static bool IsFeatherFalling(Player player)
        {
            if (player.IsOnGround() || player.IsSwimming() || player.IsAttached() || player.GetVelocity().y >= 0f)
                return false;
            foreach (StatusEffect effect in player.GetSEMan().GetStatusEffects())
                if (effect is SE_Stats stats && stats.m_maxMaxFallSpeed > 0f) return true;
            return false;
        }
    }
}
