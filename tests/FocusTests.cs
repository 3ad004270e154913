/*
 * Checks the focus charge that comes before tracking: its stamina cost, progress bar and localized
 * label, how posture speeds it up or slows it down, and what refuses or stops it. The first three
 * tests drive the host world through Hold and Run and read the bar, label, stamina and auras. The
 * last two call the activation object and the rule functions directly with fixed numbers.
 */
using HuntersInstinct.Example;
using Xunit;

namespace HuntersInstinct.Tests
{
    public sealed class FocusTests : WorldTest
    {
        [Fact]
        public void HoldingTheKeySpendsStaminaAndFillsTheFocusBarUntilTrackingStarts()
        {
            World.Hold(true);
            World.Run(2f);

            // Standing, half the bar fills in 2 s, so a full charge takes about 4 s. Stamina falls
            // by 10 in that time, about 5 per second.
            Assert.Equal(0.5f, World.FocusProgress().Value, 0.02f);
            Assert.Equal(90f, World.LocalPlayer.GetStamina(), 0.2f);
            Assert.Equal("Locating", World.FocusLabel().text);
            // Localization.instance is static and shared, so the finally block restores the
            // English word and language for later tests.
            try
            {
                Localization.instance.AddWord("huntersinstinct_locating", "Spurensuche");
                Localization.instance.SetLanguage("German");
                // SetLanguage raises OnLanguageChange, and 0.1 s later the label must already show
                // the new word.
                World.Run(0.1f);
                Assert.Equal("Spurensuche", World.FocusLabel().text);
            }
            finally
            {
                Localization.instance.AddWord("huntersinstinct_locating", "Locating");
                Localization.instance.SetLanguage("English");
            }

            World.Run(2.4f);
            Assert.Null(World.FocusProgress());
            Assert.Null(World.FocusLabel());
            Assert.NotEmpty(World.Auras());
        }

        [Fact]
        public void PostureSetsTheLocalizationTime()
        {
            World.LocalPlayer.m_crouching = true;
            World.Hold(true);
            World.Run(1f);
            // Crouching halves the time: half the bar fills in 1 s.
            Assert.Equal(0.5f, World.FocusProgress().Value, 0.02f);

            World.Hold(false);
            World.Run(0.1f);
            World.LocalPlayer.m_crouching = false;
            World.LocalPlayer.m_onGround = false;
            World.LocalPlayer.m_velocity = new UnityEngine.Vector3(0f, -2f, 0f);
            World.LocalPlayer.GetSEMan().GetStatusEffects().Add(new SE_Stats { m_maxMaxFallSpeed = 5f });
            World.Hold(true);
            World.Run(2f);
            // Falling under a status effect that caps fall speed fills only a quarter of the bar
            // in 2 s, so a full charge would take about 8 s.
            Assert.Equal(0.25f, World.FocusProgress().Value, 0.02f);
        }

        [Fact]
        public void UnpaidStaminaAndOpenMenusStopTheCharge()
        {
            Game.m_staminaRate = 2f;
            World.LocalPlayer.m_stamina = 1f;
            World.Hold(true);
            World.Run(1f);
            Assert.Null(World.FocusProgress());
            Assert.InRange(World.LocalPlayer.GetStamina(), 0f, 1f / 6f);

            World.LocalPlayer.m_stamina = 100f;
            World.Run(0.5f);
            // Refilling the stamina is not enough after a refusal: the key has to be released
            // first.
            Assert.Null(World.FocusProgress());
            World.Hold(false);
            World.Run(0.1f);
            World.Hold(true);
            World.Run(0.5f);
            Assert.NotNull(World.FocusProgress());
            // 0.5 s at 5 stamina per second, doubled by the world rate of 2, costs 5, so 100 − 5 =
            // 95.
            Assert.Equal(95f, World.LocalPlayer.GetStamina(), 0.2f);

            InventoryGui.instance.m_visible = true;
            World.Run(0.5f);
            Assert.Empty(UnityEngine.GUI.Drawn);
            // An open inventory makes TakeInput false, so nothing is drawn and no stamina is
            // spent.
            Assert.Equal(95f, World.LocalPlayer.GetStamina(), 0.2f);
        }

        [Fact]
        public void ActivationNeedsAReleaseAfterARefusalAndChargesTheWorldRate()
        {
            var activation = new HuntersInstinctActivation();

            HuntersInstinctActivation.Result paid = activation.Tick(true, true, 10f, 5f, 1f, 2f);
            Assert.True(paid.Active);
            Assert.Equal(5f, paid.StaminaCost);
            // 10 stamina covers 5 × 2 at the world rate, but 9.9 does not. After that refusal even
            // 100 is refused until a release.
            Assert.False(activation.Tick(true, true, 9.9f, 5f, 1f, 2f).Active);
            Assert.False(activation.Tick(true, true, 100f, 5f, 1f, 2f).Active);
            activation.Tick(false, true, 100f, 5f, 1f, 2f);
            Assert.True(activation.Tick(true, true, 100f, 5f, 1f, 2f).Active);

            // A false second flag also refuses, and it too needs a release before the next
            // activation.
            Assert.False(activation.Tick(true, false, 100f, 5f, 1f, 2f).Active);
            Assert.False(activation.Tick(true, true, 100f, 5f, 1f, 2f).Active);

            HuntersInstinctActivation.Result free = new HuntersInstinctActivation().Tick(true, true, 0f, 0f, 1f, 1f);
            Assert.True(free.Active);
            Assert.Equal(0f, free.StaminaCost);
            // A world rate of 0 makes the charge free, so empty stamina still activates it.
            Assert.True(new HuntersInstinctActivation().Tick(true, true, 0f, 5f, 1f, 0f).Active);
        }

        [Fact]
        public void PostureStaminaRateAndFadeRules()
        {
            Assert.Equal(1f, HuntersInstinctRules.PostureMultiplier(true, true, 1f, 2f, 4f));
            Assert.Equal(4f, HuntersInstinctRules.PostureMultiplier(false, true, 1f, 2f, 4f));
            Assert.Equal(2f, HuntersInstinctRules.PostureMultiplier(false, false, 1f, 2f, 4f));
            Assert.Equal(3f, HuntersInstinctRules.PostureMultiplier(true, false, 1f, 2f, 4f, true, 3f));
            // A multiplier of 0 is raised to 0.1.
            Assert.Equal(0.1f, HuntersInstinctRules.PostureMultiplier(false, false, 1f, 0f, 4f));

            // The rate falls from 5 to 3 at 50 and to the last argument, 1, at 250. With a last
            // argument of 9 it stays at 5.
            Assert.Equal(3f, HuntersInstinctRules.StaminaRate(50f, 5f, 1f));
            Assert.Equal(1f, HuntersInstinctRules.StaminaRate(250f, 5f, 1f));
            Assert.Equal(5f, HuntersInstinctRules.StaminaRate(50f, 5f, 9f));

            // The expected 0.5 is where 0.25 lies between 0.1 and 0.4. With the flag false the
            // fade is 0, and SmoothFade clamps 3 to 1.
            Assert.Equal(0.5f, HuntersInstinctRules.StepFade(0.25f, true, 0.1f, 0.4f, 0.2f));
            Assert.Equal(0f, HuntersInstinctRules.StepFade(0.25f, false, 0.1f, 0.4f, 0.2f));
            Assert.Equal(0.5f, HuntersInstinctRules.SmoothFade(0.5f));
            Assert.Equal(1f, HuntersInstinctRules.SmoothFade(3f));
        }
    }
}
