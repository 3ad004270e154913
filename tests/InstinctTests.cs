/*
 * Checks the auras drawn during tracking: which creatures and players get one, their order, size
 * and colour, how long they outlast the key, and how the exclusion list matches names. The first
 * three tests spawn extra characters or rewrite the config with WorldWith, then hold the key for
 * 4.5 s. The last two call the rule and exclusion functions directly.
 */
using System.Linq;
using HuntersInstinct.Example;
using UnityEngine;
using Xunit;

namespace HuntersInstinct.Tests
{
    public sealed class InstinctTests : WorldTest
    {
        [Fact]
        public void AurasMarkEligibleCreaturesNearestFirstAndFadeAfterRelease()
        {
            // None of the three spawned characters should get an aura: a friendly skeleton in the
            // players' faction and two greydwarfs at z −8 and z 21.
            HostWorld.Spawn<Character>("Skeleton_Friendly(Clone)", new Vector3(1f, 0f, 8f), Character.Faction.Players, typeof(BaseAI));
            HostWorld.Spawn<Character>("Greydwarf(Clone)", new Vector3(0f, 0f, -8f), Character.Faction.ForestMonsters, typeof(BaseAI));
            HostWorld.Spawn<Character>("Greydwarf(Clone)", new Vector3(0f, 0f, 21f), Character.Faction.ForestMonsters, typeof(BaseAI));
            World.Hold(true);
            World.Run(4.5f);

            var auras = World.Auras();
            Assert.Equal(new[] { World.Boar, World.Greydwarf }, auras.Select(aura => aura.Target));
            // Auras come nearest first, so the first one is drawn wider than the second.
            Assert.True(auras[0].Rect.width > auras[1].Rect.width);
            Assert.Equal(0.25f, auras[0].Color.g, 0.01f);

            World.Hold(false);
            World.Run(4.5f);
            Assert.NotEmpty(World.Auras());
            // After the release the auras last more than 4.5 s and are gone by 5.5 s.
            World.Run(1f);
            Assert.Empty(World.Auras());
        }

        [Fact]
        public void TamedExcludedAndSurplusCreaturesGetNoAura()
        {
            // The exclusion "BOAR" removes the boar despite the case difference. With at most one
            // aura only the troll gets one, and the tamed deer gets none.
            WorldWith("[01 - General]\n05 - Excluded Prefabs = wolf, BOAR\n[05 - Performance]\n01 - Maximum Auras = 1\n");
            HostWorld.Spawn<Character>("Deer(Clone)", new Vector3(0f, 0f, 5f), Character.Faction.AnimalsVeg, typeof(AnimalAI)).m_tamed = true;
            HostWorld.Spawn<Character>("Troll(Clone)", new Vector3(0f, 0f, 13f), Character.Faction.ForestMonsters, typeof(BaseAI));
            World.Hold(true);
            World.Run(4.5f);

            Assert.Equal("Troll(Clone)", Assert.Single(World.Auras()).Target.gameObject.name);
        }

        [Fact]
        public void PlayerTrackingDrawsTheGoldAuraAboveTheMinimumLevel()
        {
            WorldWith("[07 - Player Tracking]\n01 - Enabled = true\n04 - Aura Color = nonsense\n" +
                      "[04 - Tracking Instinct]\n01 - Enabled = false\n");
            // Raises Tracking to 30 with no console message.
            World.LocalPlayer.GetSkills().CheatRaiseSkill("Tracking", 30f, false);
            World.Hold(true);
            World.Run(4.5f);

            var aura = Assert.Single(World.Auras());
            Assert.Same(World.OtherPlayer, aura.Target);
            // The nonsense colour falls back to gold, (1, 215/255 ≈ 0.843, 0).
            Assert.Equal((1f, 0.843f, 0f), (aura.Color.r, (float)System.Math.Round(aura.Color.g, 3), aura.Color.b));
        }

        [Fact]
        public void DetectionRules()
        {
            // A false first flag always gives Ignore. Otherwise a true second flag or a false
            // third flag gives Passive, and only true, false, true gives Hostile.
            Assert.Equal(HuntersInstinctRules.Kind.Ignore, HuntersInstinctRules.Classify(false, true, true));
            Assert.Equal(HuntersInstinctRules.Kind.Passive, HuntersInstinctRules.Classify(true, true, true));
            Assert.Equal(HuntersInstinctRules.Kind.Passive, HuntersInstinctRules.Classify(true, false, false));
            Assert.Equal(HuntersInstinctRules.Kind.Hostile, HuntersInstinctRules.Classify(true, false, true));

            // Hostile creatures are always detected, passive ones only with the flag set, and
            // ignored ones never.
            Assert.True(HuntersInstinctRules.CanDetectWithInstinct(HuntersInstinctRules.Kind.Hostile, false));
            Assert.True(HuntersInstinctRules.CanDetectWithInstinct(HuntersInstinctRules.Kind.Passive, true));
            Assert.False(HuntersInstinctRules.CanDetectWithInstinct(HuntersInstinctRules.Kind.Passive, false));
            Assert.False(HuntersInstinctRules.CanDetectWithInstinct(HuntersInstinctRules.Kind.Ignore, true));

            // The distance is passed squared: 100² passes and 101² fails. NaN and infinite inputs
            // are refused, as are the cases with a set second flag or a set eighth flag without
            // the ninth.
            Assert.True(HuntersInstinctRules.CanDetectPlayer(true, false, false, 30f, 25, 100f * 100f, 500f, false, false));
            Assert.False(HuntersInstinctRules.CanDetectPlayer(true, false, false, 30f, 25, 101f * 101f, 500f, false, false));
            Assert.False(HuntersInstinctRules.CanDetectPlayer(true, false, false, 30f, 25, float.NaN, 50f, false, false));
            Assert.False(HuntersInstinctRules.CanDetectPlayer(true, false, false, 30f, 25, 1f, float.PositiveInfinity, false, false));
            Assert.False(HuntersInstinctRules.CanDetectPlayer(true, false, false, 20f, 25, 1f, 50f, false, true));
            Assert.False(HuntersInstinctRules.CanDetectPlayer(true, false, false, 30f, 25, 1f, 50f, true, false));
            Assert.True(HuntersInstinctRules.CanDetectPlayer(true, false, false, 30f, 25, 1f, 50f, true, true));
            Assert.False(HuntersInstinctRules.CanDetectPlayer(true, true, false, 30f, 25, 1f, 50f, false, false));

            // The scale is 1 at distance 0 and 0.75 at 10, and it bottoms out at 0.5 by 50.
            Assert.Equal(1f, HuntersInstinctRules.AuraDistanceScale(0f, 20f));
            Assert.Equal(0.75f, HuntersInstinctRules.AuraDistanceScale(10f, 20f));
            Assert.Equal(0.5f, HuntersInstinctRules.AuraDistanceScale(50f, 20f));
        }

        [Fact]
        public void ExclusionsIgnoreCaseCloneSuffixAndSpaces()
        {
            var exclusions = new HuntersInstinctExclusions();

            // Names match after trimming, ignoring case and a (Clone) suffix on either side. Empty
            // or null lists match nothing.
            Assert.True(exclusions.Contains(" Boar , Neck(Clone),", "boar(Clone)"));
            Assert.True(exclusions.Contains(" Boar , Neck(Clone),", "NECK"));
            Assert.False(exclusions.Contains(" Boar , Neck(Clone),", "Boar2"));
            Assert.False(exclusions.Contains("", ""));
            Assert.False(exclusions.Contains(null, "Boar"));
            Assert.Equal("Greydwarf", HuntersInstinctExclusions.PrefabName(" Greydwarf (Clone) "));
        }
    }
}
