/*
 * Checks the plug-in's life cycle: the config file and Tracking skill it sets up on load, the
 * reload after the cfg is edited on disk, and the clean-up when it is destroyed.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace HuntersInstinct.Tests
{
    public sealed class SettingsTests : WorldTest
    {
        [Fact]
        public void LoadingWritesTheCfgAndRegistersTheTrackingSkill()
        {
            string[] cfg = File.ReadAllLines(World.Plugin.Config.ConfigFilePath);

            // Sections appear in numbered order, and local-only settings say Not Synced with
            // Server in their description.
            Assert.Equal(new[] { "[01 - General]", "[02 - Footprints]", "[03 - Tracking Skill]", "[04 - Tracking Instinct]",
                "[05 - Performance]", "[06 - Localization Movement]", "[07 - Player Tracking]" }, cfg.Where(l => l.StartsWith('[')));
            Assert.Contains("## Hold this key to activate tracking mode. Release to stop. [Not Synced with Server]", cfg);
            Assert.Contains("01 - Maximum Auras = 64", cfg);
            // A Skills created after loading must carry the Tracking definition, with a 64-pixel
            // icon and a localized description.
            Skills.SkillDef tracking = new GameObject("Viking", typeof(Skills)).GetComponent<Skills>()
                .m_skills.Single(def => def.m_skill == Example.HostWorld.Tracking);
            Assert.Equal(64, tracking.m_icon.texture.width);
            Assert.StartsWith("Read tracks", Localization.instance.Localize(tracking.m_description));
        }

        [Fact]
        public void SavingTheCfgWhileTheGameRunsReloadsItAfterAQuietPeriod()
        {
            string path = World.Plugin.Config.ConfigFilePath;
            File.WriteAllText(path, File.ReadAllText(path).Replace("03 - Activation Key = LeftAlt", "03 - Activation Key = Z"));
            // The reload waits for a quiet period, so frames keep running for 2 s of wall-clock
            // time rather than game time.
            for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < 2;)
            {
                World.Run(Example.HostWorld.FrameSeconds);
                Thread.Sleep(5);
            }

            World.Hold(true);
            World.Run(0.5f);
            // The old key no longer starts the charge, while the new key, Z, does.
            Assert.Null(World.FocusProgress());
            Input.SetKey(KeyCode.Z, true);
            World.Run(0.5f);
            Input.SetKey(KeyCode.Z, false);
            Assert.NotNull(World.FocusProgress());
        }

        [Fact]
        public void DestroyingThePluginUnpatchesAndFreesWhatItMade()
        {
            World.Hold(true);
            World.Run(6f, () => World.Boar.transform.position += new Vector3(0.03f, 0f, 0f));
            Assert.NotEmpty(World.Footprints());

            Object.Destroy(World.Plugin);

            // After destruction, a new Skills no longer gets the Tracking definition, no object
            // named HuntersInstinct.* remains and nothing is drawn.
            Assert.DoesNotContain(new GameObject("Viking", typeof(Skills)).GetComponent<Skills>().m_skills,
                def => def.m_skill == Example.HostWorld.Tracking);
            Assert.DoesNotContain(Resources.FindObjectsOfTypeAll<Object>(), o => o.name?.StartsWith("HuntersInstinct.") == true);
            World.Run(0.5f);
            Assert.Empty(GUI.Drawn);
        }
    }
}
