/*
 * Checks the footprints shown while tracking: where a walking boar's prints land, their mesh,
 * size, colour and fade, their removal on release or taming, and the rules behind style, tracking
 * and opacity. WalkWhileTracking charges for 4.1 s, then moves the boar and the greydwarf along x
 * at 2.5 m/s for the given time.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace HuntersInstinct.Tests
{
    public sealed class FootprintTests : WorldTest
    {
        private void WalkWhileTracking(float seconds)
        {
            World.Hold(true);
            World.Run(4.1f);
            World.Run(seconds, () =>
            {
                World.Boar.transform.position += new Vector3(2.5f / 60f, 0f, 0f);
                World.Greydwarf.transform.position += new Vector3(2.5f / 60f, 0f, 0f);
            });
        }

        [Fact]
        public void AWalkingBoarLeavesAlternatingPrintsOfItsShapeThatFadeAway()
        {
            WalkWhileTracking(4f);

            var prints = World.Footprints().OrderBy(print => print.transform.position.x).ToList();
            // 4 s at 2.5 m/s covers 10 m. At 0.75 m per print that makes about 13 prints, hence
            // the range 12 to 14.
            Assert.InRange(prints.Count, 12, 14);
            for (int i = 1; i < prints.Count; i++)
            {
                Vector3 previous = prints[i - 1].transform.position, current = prints[i].transform.position;
                Assert.Equal(0.75f, current.x - previous.x, 0.01f);
                // Neighbouring prints fall on opposite sides of z = 10, alternating between left
                // and right.
                Assert.True((previous.z - 10f) * (current.z - 10f) < 0f);
            }
            Assert.All(prints, print => Assert.Equal(0.018f, print.transform.position.y, 0.001f));
            // Shape0 and a scale of 0.3 match the boar's automatic style tested below.
            Assert.Equal("HuntersInstinct.Shape0", prints[0].GetComponent<MeshFilter>().sharedMesh.name);
            Assert.Equal(0.3f, prints[0].transform.localScale.x, 0.001f);
            var properties = new MaterialPropertyBlock();
            prints[prints.Count / 2].GetPropertyBlock(properties);
            Color colour = properties.GetColor(Shader.PropertyToID("_Color"));
            Assert.Equal((1f, 32f / 255f), (colour.r, colour.g));
            Assert.InRange(colour.a, 0.05f, 0.7f);

            World.Hold(false);
            World.Boar.transform.position += new Vector3(100f, 0f, 0f);
            // Once the key is released and the boar is 100 m away, every print is gone after 5.1
            // s.
            World.Run(5.1f);
            Assert.Empty(World.Footprints());
        }

        [Fact]
        public void TamingATrackedBoarRemovesItsPrints()
        {
            WalkWhileTracking(2f);
            Assert.NotEmpty(World.Footprints());

            World.Boar.m_tamed = true;
            World.Run(0.3f);
            Assert.Empty(World.Footprints());
        }

        [Fact]
        public void FootprintStyleTrackingAndOpacityRules()
        {
            // Style overrides are trimmed and matched without regard to case. "Auto", an unknown
            // value and null all fall back to a style for each creature.
            Assert.Equal((1, 0.36f), Style(HuntersInstinctRules.GetFootprintStyle("Boar", " PAWS ")));
            Assert.Equal((0, 0.30f), Style(HuntersInstinctRules.GetFootprintStyle("Boar", "Auto")));
            Assert.Equal((3, 0.22f), Style(HuntersInstinctRules.GetFootprintStyle("Chicken", "unknown")));
            Assert.Equal((1, 0.32f), Style(HuntersInstinctRules.GetFootprintStyle("Troll", null)));

            var tracking = new HuntersInstinctTracking();
            Assert.False(tracking.Update(0f, 10f, false, false, true));
            Assert.True(tracking.Update(1f, 10f, true, false));
            Assert.True(tracking.Update(10f, 10f, false, false, true));
            Assert.True(tracking.Update(19f, 10f, false, true));
            Assert.True(tracking.Update(28f, 10f, false, true));
            Assert.False(tracking.Update(29.5f, 10f, false, true));

            Assert.Equal(0f, HuntersInstinctRules.FootprintOpacity(0f, 10f, 0.7f, 0.25f));
            // Opacity is 0 at age 0 and at the 10 s lifetime. At age 1 it is 0.7 × 0.9 × 0.9 ≈
            // 0.567.
            Assert.Equal(0.7f * 0.9f * 0.9f, HuntersInstinctRules.FootprintOpacity(1f, 10f, 0.7f, 0.25f), 0.001f);
            Assert.Equal(0f, HuntersInstinctRules.FootprintOpacity(10f, 10f, 0.7f, 0.25f));
        }

        private static (int, float) Style(HuntersInstinctRules.FootprintStyle style) => (style.Shape, style.Size);
    }
}
