/*
 * Exercises the Tracking skill through the host's console cheat commands and a save/load round
 * trip, each test starting from a fresh world supplied by WorldTest.
 */
using System.IO;
using System.Linq;
using HuntersInstinct.Example;
using UnityEngine;
using Xunit;

namespace HuntersInstinct.Tests
{
    public sealed class SkillTests : WorldTest
    {
        [Fact]
        public void ConsoleCheatsRaiseAndResetTrackingAndPassOtherSkillsOn()
        {
            Skills skills = World.LocalPlayer.GetSkills();

            skills.CheatRaiseSkill("Tracking", 30f, true);
            Assert.Equal(30f, World.TrackingLevel);
            Assert.Equal("Tracking = 30", Console.instance.m_chatBuffer.Last());
            // The lowercase name still reaches Tracking, and raising 30 by 500 ends at 100, so the
            // level is capped.
            skills.CheatRaiseSkill("tracking", 500f, true);
            Assert.Equal(100f, World.TrackingLevel);
            skills.CheatResetSkill("Tracking");
            Assert.Equal(0f, World.TrackingLevel);
            Assert.Equal("Tracking = 0", Console.instance.m_chatBuffer.Last());
            // A name other than Tracking goes to the host's own skill and leaves Tracking
            // untouched.
            skills.CheatRaiseSkill("Sneak", 5f, true);
            Assert.Equal(5f, skills.GetSkillLevel(Skills.SkillType.Sneak));
            Assert.Equal(0f, World.TrackingLevel);
        }

        [Fact]
        public void ASavedTrackingLevelSurvivesLoadingIntoSkillsWithoutTheSkill()
        {
            World.LocalPlayer.GetSkills().CheatRaiseSkill("Tracking", 30f, false);
            var save = new MemoryStream();
            World.LocalPlayer.GetSkills().Save(new BinaryWriter(save));
            var loaded = new GameObject("Viking", typeof(Skills)).GetComponent<Skills>();
            // Dropping the Tracking definition means Load must rebuild it, description included,
            // from the saved data alone.
            loaded.m_skills.RemoveAll(def => def.m_skill == HostWorld.Tracking);

            // Rewinding is needed because Save left the stream positioned at its end.
            save.Position = 0;
            loaded.Load(new BinaryReader(save));

            Assert.Equal(30f, loaded.GetSkillLevel(HostWorld.Tracking));
            Assert.Equal("$huntersinstinct_skill_description", loaded.GetSkill(HostWorld.Tracking).m_info.m_description);
        }
    }
}
