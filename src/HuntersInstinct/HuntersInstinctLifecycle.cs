/*
 * Resets all per-session tracking state and registers the custom Tracking skill with the game's
 * Skills component through Harmony patches. ClearSession empties every target, mark, detection and
 * candidate collection together, so none keeps references into the previous session.
 */
using HarmonyLib;

namespace HuntersInstinct
{
    public sealed partial class HuntersInstinctPlugin
    {
        private void ClearSession()
        {
            ClearTrails();
            _trackingActive = false;
            _focus.Reset();
            _focusBarAlpha = _focusBarProgress = 0f;
            if (_focusCanvas) _focusCanvas.SetActive(false);
            _instinctMarks.Clear();
            _activation.Reset();
            _instinctTargets.Clear();
            _lastDetection.Clear();
            _oldDetections.Clear();
            _characterSnapshot.Clear();
            _instinctCandidates.Clear();
            _selectedInstinctTargets.Clear();
            // Cleared last, because ClearTrails and the resets above do not read it.
            _activePlayer = null;
        }

        /// <summary>
        /// The skill is added after Skills.Awake builds its list and before Load reads saved data,
        /// so a saved Tracking level has a definition to attach to.
        /// </summary>
        [HarmonyPatch(typeof(Skills), nameof(Skills.Awake))] private static class Skills_Awake_RegisterTracking
        {
            private static void Postfix(Skills __instance) => RegisterSkill(__instance);
        }
        [HarmonyPatch(typeof(Skills), nameof(Skills.Load))] private static class Skills_Load_RegisterTracking
        {
            private static void Prefix(Skills __instance) => RegisterSkill(__instance);
        }
        [HarmonyPatch(typeof(Skills), "IsSkillValid")]
        private static class Skills_IsSkillValid_AllowTracking
        {
            private static void Postfix(Skills.SkillType type, ref bool __result)
            {
                // Makes the skill system accept the custom integer id, which is not a built-in
                // SkillType value.
                if ((int)type == TrackingSkillId) __result = true;
            }
        }
    }
}
