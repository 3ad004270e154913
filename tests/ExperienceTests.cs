/*
 * Checks how the mod trains the Tracking skill in the host world. Studying footprints close by
 * gives one point, with a five-second pause between points, and each detected creature gives one
 * point at most once a minute. Each test holds the key, advances the world in timed runs and reads
 * the skill's level and accumulator through the Tracking property.
 */
using HuntersInstinct.Example;
using UnityEngine;
using Xunit;

namespace HuntersInstinct.Tests
{
    public sealed class ExperienceTests : WorldTest
    {
        private (float, float) Tracking
        {
            get
            {
                Skills.Skill skill = World.LocalPlayer.GetSkills().GetSkill(HostWorld.Tracking);
                return (skill.m_level, skill.m_accumulator);
            }
        }

        private void Place(Vector3 position)
        {
            World.LocalPlayer.transform.position = position;
            World.Camera.transform.position = position + new Vector3(0f, 1.8f, -4f);
        }

        [Fact]
        public void StudyingFootprintsNearbyTrainsTrackingAtMostEveryFiveSeconds()
        {
            // With the instinct disabled, the footprints are the only thing left that can give
            // experience.
            WorldWith("[04 - Tracking Instinct]\n01 - Enabled = false\n");
            World.Boar.transform.position = new Vector3(-6f, 0f, 2f);
            Place(new Vector3(-3f, 0f, 0f));
            float start = Time.time;
            void Walk()
            {
                World.Boar.transform.position += new Vector3(1.5f / 60f, 0f, 0f);
                // The player stands still for the first 4.2 s and then keeps pace with the boar,
                // staying near its fresh prints.
                if (Time.time - start > 4.2f) Place(World.LocalPlayer.transform.position + new Vector3(1.5f / 60f, 0f, 0f));
            }
            World.Hold(true);

            World.Run(5.4f, Walk);
            Assert.Equal((0f, 0f), Tracking);
            World.Run(0.6f, Walk);
            Assert.Equal((1f, 0f), Tracking);
            World.Run(3.5f, Walk);
            Assert.Equal((1f, 0f), Tracking);
            World.Run(2f, Walk);
            // (1f, 1f) means the second point is banked, not a new level, because
            // Skills.RaiseSkill asks for level + 1 = 2 points to reach level 2.
            Assert.Equal((1f, 1f), Tracking);
        }

        [Fact]
        public void EachDetectedCreatureTrainsTrackingOncePerMinute()
        {
            void Pace()
            {
                // Stamina is refilled every frame, so the held charge is never refused for its
                // cost.
                World.LocalPlayer.m_stamina = 100f;
                var step = new Vector3(0.5f / 60f, 0f, 0f);
                Place(World.LocalPlayer.transform.position + step);
                World.Boar.transform.position += step;
                World.Greydwarf.transform.position += step;
            }
            World.Hold(true);
            // Steps one frame at a time until the first point lands, giving up after 1200 frames,
            // so the timed runs below count from that moment.
            for (int frame = 0; frame < 1200 && Tracking == (0f, 0f); frame++) World.Run(HostWorld.FrameSeconds, Pace);
            Assert.Equal((1f, 0f), Tracking);

            World.Run(5.5f, Pace);
            Assert.Equal((1f, 1f), Tracking);
            World.Run(53f, Pace);
            Assert.Equal((1f, 1f), Tracking);
            World.Run(2f, Pace);
            // About 60.5 s after the first point, the first creature pays again. With 2 points
            // banked, level 1 becomes 2 and the accumulator empties.
            Assert.Equal((2f, 0f), Tracking);
        }
    }
}
