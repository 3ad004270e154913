/*
 * Harmony prefixes take over the raise and reset skill cheat commands when the given name refers
 * to tracking. In that case they change the tracking skill directly and return false, so the
 * original method is skipped. For any other name they return true and the original runs unchanged.
 */
using HarmonyLib;
using UnityEngine;

namespace HuntersInstinct
{
    public sealed partial class HuntersInstinctPlugin
    {
        [HarmonyPatch(typeof(Skills), "CheatRaiseSkill")]
        private static class Skills_CheatRaiseSkill_Tracking
        {
            private static bool Prefix(Skills __instance, string name, float value, bool showMessage)
            {
                if (!IsTrackingName(name)) return true;
                // The skill is registered before GetSkill. The level is then clamped to the range
                // from 0 to MaximumPlayerTrackingRange.
                RegisterSkill(__instance);
                Skills.Skill skill = __instance.GetSkill(TrackingSkill);
                skill.m_level = Mathf.Clamp(skill.m_level + value, 0f, MaximumPlayerTrackingRange);
                // Rebalancing runs only when the skill cap is in use.
                if (__instance.m_useSkillCap) __instance.RebalanceSkills(TrackingSkill);
                if (showMessage && Console.instance) Console.instance.Print("Tracking = " + skill.m_level);
                return false;
            }
        }

        [HarmonyPatch(typeof(Skills), "CheatResetSkill")]
        private static class Skills_CheatResetSkill_Tracking
        {
            private static bool Prefix(Skills __instance, string name)
            {
                if (!IsTrackingName(name)) return true;
                __instance.ResetSkill(TrackingSkill);
                if (Console.instance) Console.instance.Print("Tracking = 0");
                return false;
            }
        }
    }
}
