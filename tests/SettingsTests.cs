using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace HuntersInstinct.Tests
{
    public sealed class SettingsTests : WorldTest
    {
        [Fact]
        public void LoadingWritesTheCfgAndRegistersTheTrackingSkill()
        {
            string[] cfg = File.ReadAllLines(World.Plugin.Config.ConfigFilePath);

            Assert.Equal(new[] { "[01 - General]", "[02 - Footprints]", "[03 - Tracking Skill]", "[04 - Tracking Instinct]",
                "[05 - Performance]", "[06 - Localization Movement]", "[07 - Player Tracking]" }, cfg.Where(l => l.StartsWith('[')));
            Assert.Contains("## Hold this key to activate tracking mode. Release to stop. [Not Synced with Server]", cfg);
            Assert.Contains("01 - Maximum Auras = 64", cfg);
            Skills.SkillDef tracking = new GameObject("Viking", typeof(Skills)).GetComponent<Skills>()
                .m_skills.Single(def => def.m_skill == Example.HostWorld.Tracking);
            Assert.Equal(64, tracking.m_icon.texture.width);
            Assert.StartsWith("Read tracks", Localization.instance.Localize(tracking.m_description));
        }
    }
}
