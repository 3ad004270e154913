/*
 * Chooses which characters receive instinct auras, keeps their marks alive or drops them, and
 * awards Tracking skill experience. SampleInstinctTargets rebuilds _instinctTargets from the
 * current targets plus newly eligible characters, sorts them nearest first and caps them at the
 * configured aura limit. UpdateInstinctMarks ticks each mark's fade and prunes targets that died,
 * expired or became ineligible. TrainTracking grants experience either for a footprint the player
 * looked at closely or for a creature in view. _instinctTargets and _instinctMarks are kept in
 * step: every target has a mark, and any removal drops both.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HuntersInstinct
{
    public sealed partial class HuntersInstinctPlugin
    {
        /// <summary>
        /// Instinct needs tracking mode on, at least one of creature or player instinct enabled,
        /// and a living active player.
        /// </summary>
        private bool InstinctActive => _trackingActive && (_instinctEnabled.Value || _playerTrackingEnabled.Value)
                                       && _activePlayer && !_activePlayer.IsDead();

        private void SampleInstinctTargets(List<Character> characters)
        {
            if (!InstinctActive) return;
            Vector3 origin = _activePlayer.transform.position;
            // Current targets are added first, so they keep competing on distance even if they
            // fail this pass's checks. They are not added twice, because already-marked characters
            // only get refreshed below.
            _instinctCandidates.Clear();
            _instinctCandidates.AddRange(_instinctTargets);
            foreach (Character character in characters)
            {
                if (!character) continue;
                if (character.IsPlayer())
                {
                    if (!CanTrackPlayer(character)) continue;
                }
                else
                {
                    // Squared distances avoid a square root. With a reach of 20, anything farther
                    // than 400 squared units is skipped.
                    if (!_instinctEnabled.Value || (character.transform.position - origin).sqrMagnitude > _instinctReach * _instinctReach) continue;
                    if (!HuntersInstinctRules.CanDetectWithInstinct(Classify(character), character.GetBaseAI() is AnimalAI))
                        continue;
                }
                // Refreshing an existing mark extends its lifetime only while the character still
                // passes these checks. A creature that leaves range stops being refreshed, so its
                // mark eventually expires in UpdateInstinctMarks.
                if (_instinctMarks.TryGetValue(character, out HuntersInstinctMark mark)) mark.Refresh(Time.time, _auraLifetime);
                else _instinctCandidates.Add(character);
            }
            // Sorting nearest first makes the cap below keep the closest targets. Distances are
            // measured from the player position taken at the start of sampling.
            _instinctCandidates.Sort((a, b) => (a.transform.position - origin).sqrMagnitude
                .CompareTo((b.transform.position - origin).sqrMagnitude));
            _selectedInstinctTargets.Clear();
            // With 70 candidates and a limit of 64, only the 64 nearest are selected.
            int count = System.Math.Min(_instinctCandidates.Count, _maxGlows.Value);
            for (int i = 0; i < count; i++) _selectedInstinctTargets.Add(_instinctCandidates[i]);
            // The reverse loop lets RemoveAt run without skipping entries. Targets that lost their
            // place have their marks discarded here.
            for (int i = _instinctTargets.Count - 1; i >= 0; i--) if (!_selectedInstinctTargets.Contains(_instinctTargets[i]))
            {
                _instinctMarks.Remove(_instinctTargets[i]);
                _instinctTargets.RemoveAt(i);
            }
            // The list is rebuilt in distance order. Marks of surviving targets are reused, so
            // their fade phase carries over.
            _instinctTargets.Clear();
            for (int i = 0; i < count; i++)
            {
                Character character = _instinctCandidates[i];
                // Newly selected targets get a fresh mark refreshed to the current time.
                if (!_instinctMarks.TryGetValue(character, out HuntersInstinctMark mark))
                {
                    mark = new HuntersInstinctMark();
                    mark.Refresh(Time.time, _auraLifetime);
                    _instinctMarks.Add(character, mark);
                }
                _instinctTargets.Add(character);
            }
        }

        /// <summary>
        /// When validate is true, eligibility rules are rechecked. Otherwise a target is dropped
        /// only when destroyed, dead, or when Tick reports its mark has finished fading out.
        /// </summary>
        private void UpdateInstinctMarks(float now, bool validate)
        {
            for (int i = _instinctTargets.Count - 1; i >= 0; i--)
            {
                Character character = _instinctTargets[i];
                // && binds tighter than ||, so the eligibility check applies only when validate is
                // set. Tick runs last and only for targets that passed the earlier checks.
                if (!character || character.IsDead() || validate && !CanRetainInstinctTarget(character)
                    || !_instinctMarks[character].Tick(now, Time.unscaledDeltaTime, FadeInSeconds, FadeOutSeconds))
                {
                    _instinctMarks.Remove(character);
                    _instinctTargets.RemoveAt(i);
                }
            }
        }

        private void TrainTracking(float now)
        {
            // Detection timestamps older than 120 s, or for destroyed characters, are collected
            // first and removed afterwards. A dictionary cannot be modified while it is being
            // enumerated.
            _oldDetections.Clear();
            foreach (KeyValuePair<Character, float> entry in _lastDetection)
                if (!entry.Key || now - entry.Value > 120f) _oldDetections.Add(entry.Key);
            foreach (Character character in _oldDetections) _lastDetection.Remove(character);
            // Awards need a 5 s cooldown, positive experience, at least 2 m of movement since the
            // last award (4 = 2²) and no blocking UI. The timestamp pruning above still runs when
            // these gates return early.
            if (now < _nextExperience || _experience.Value <= 0f ||
                (_activePlayer.transform.position - _trainingOrigin).sqrMagnitude < 4f || UiBlocking()) return;
            Camera camera = Camera.main;
            if (!camera) return;
            bool rewarded = false;
            // Footprints are tried first. Only one within 3 m of the player's center (9 = 3²), on
            // screen and not hidden from the camera can reward.
            if (_trailsEnabled.Value) foreach (GroundMark mark in _marks)
            {
                if (!CanRewardMark(mark) || mark.Studied || now - mark.Born >= mark.Lifetime) continue;
                Vector3 markPosition = mark.Object.transform.position;
                if ((markPosition - _activePlayer.GetCenterPoint()).sqrMagnitude > 9f
                    || !OnScreen(camera, markPosition)) continue;
                // A linecast from the camera to a point 8 cm above the mark that hits the ground
                // mask means the mark is hidden.
                if (Physics.Linecast(camera.transform.position, markPosition + Vector3.up * 0.08f,
                    _groundMask, QueryTriggerInteraction.Ignore)) continue;
                // Flagging the mark as studied lets each footprint reward at most once.
                mark.Studied = true;
                rewarded = true;
                break;
            }

            // Creature targets are the fallback. Each creature can reward at most once per 60 s,
            // and players never reward.
            if (!rewarded) foreach (Character character in _instinctTargets)
            {
                if (!character || character.IsPlayer() || character.IsDead() || !HuntersInstinctRules.CanRewardCreature(IsExcluded(character.gameObject.name),
                    character.IsTamed(), _trackTamed.Value, _tamedExperience.Value)
                    || (character.transform.position - _activePlayer.transform.position).sqrMagnitude > _instinctReach * _instinctReach) continue;
                if (!OnScreen(camera, character.GetCenterPoint())) continue;
                if (_lastDetection.TryGetValue(character, out float lastReward) && now - lastReward < 60f) continue;
                _lastDetection[character] = now;
                rewarded = true;
                break;
            }
            if (!rewarded) return;
            // At most one award per call, whichever source qualified. The cooldown and the
            // movement origin both restart from it.
            _activePlayer.GetSkills().RaiseSkill(TrackingSkill, _experience.Value);
            _nextExperience = now + 5f;
            _trainingOrigin = _activePlayer.transform.position;
        }

        /// <summary>
        /// Visible means in front of the camera (z &gt; 0) with viewport x and y both inside 0..1.
        /// </summary>
        private static bool OnScreen(Camera camera, Vector3 position)
        {
            Vector3 viewport = camera.WorldToViewportPoint(position);
            return viewport.z > 0f && viewport.x >= 0f && viewport.x <= 1f && viewport.y >= 0f && viewport.y <= 1f;
        }

        private bool IsExcluded(string prefab) => _exclusions.Contains(_excludedPrefabs.Value, prefab);

        private bool CanTrackMark(GroundMark mark)
        {
            // The live creature's tamed state is used while it exists; otherwise the flag captured
            // when the mark was emitted.
            bool tamed = mark.Source ? mark.Source.IsTamed() : mark.WasTamed;
            return HuntersInstinctRules.CanTrackCreature(IsExcluded(mark.Prefab), tamed, _trackTamed.Value);
        }

        private bool CanRewardMark(GroundMark mark)
        {
            bool tamed = mark.Source ? mark.Source.IsTamed() : mark.WasTamed;
            return HuntersInstinctRules.CanRewardCreature(IsExcluded(mark.Prefab), tamed, _trackTamed.Value,
                _tamedExperience.Value);
        }

        /// <summary>
        /// Returns Ignore for missing, dead or player characters, when no player is active, or for
        /// creatures excluded or filtered by the tamed rule. Anything else is classified from its
        /// AI and hostility toward the player.
        /// </summary>
        private HuntersInstinctRules.Kind Classify(Character c)
        {
            if (!c || c.IsDead() || c.IsPlayer() || !_activePlayer || !HuntersInstinctRules.CanTrackCreature(IsExcluded(c.gameObject.name), c.IsTamed(), _trackTamed.Value))
                return HuntersInstinctRules.Kind.Ignore;
            BaseAI ai = c.GetBaseAI();
            return HuntersInstinctRules.Classify(ai, ai is AnimalAI, BaseAI.IsEnemy(c, _activePlayer));
        }

        /// <summary>
        /// Clamped to 1..100 m, so a configured 250 becomes 100.
        /// </summary>
        private float PlayerTrackingReach => Mathf.Clamp(_playerDetectionRange.Value, 1f,
            MaximumPlayerTrackingRange);

        private bool CanTrackPlayer(Character character)
        {
            // The network view must exist and be valid before the player's PvP and death state are
            // read.
            return _activePlayer && character is Player player && player && player.m_nview != null &&
                   player.m_nview.IsValid() && HuntersInstinctRules.CanDetectPlayer(_playerTrackingEnabled.Value,
                ReferenceEquals(player, _activePlayer), player.IsDead(), _trackingLevel,
                _playerMinimumLevel.Value, (player.transform.position - _activePlayer.transform.position).sqrMagnitude,
                PlayerTrackingReach, _onlyPvpPlayers.Value, player.IsPVPEnabled());
        }

        /// <summary>
        /// Decides retention. Players get the full player check again. Creatures need instinct
        /// enabled and a non-Ignore class, and are not range-checked here.
        /// </summary>
        private bool CanRetainInstinctTarget(Character character)
        {
            return character.IsPlayer()
                ? CanTrackPlayer(character)
                : _instinctEnabled.Value && Classify(character) != HuntersInstinctRules.Kind.Ignore;
        }

        private Color PlayerAuraColor()
        {
            if (_cachedPlayerAuraColor != _playerAuraColor.Value)
            {
                _cachedPlayerAuraColor = _playerAuraColor.Value;
                // A string that does not parse falls back to gold.
                if (!ColorUtility.TryParseHtmlString(_cachedPlayerAuraColor, out _parsedPlayerAuraColor))
                    _parsedPlayerAuraColor = new Color(1f, 0.84313726f, 0f);
            }
            return _parsedPlayerAuraColor;
        }
    }
}
