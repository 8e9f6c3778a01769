/*
 * These tests build small ContainerStepViewModel steps with a helper and drive them only through
 * ToggleOption and LoadDefaults. They then read IsSelected, IsSatisfied and SelectedCount to check
 * the min/max rules.
 */
using System.Linq;
using Pos_dk.Models.Restaurant;
using Xunit;

namespace Pos_dk.Tests
{
    // A restaurant dish's container step (e.g. "choose a side"): how taps on its options select,
    // within the step's min/max and mandatory rules, what is added to the dish.
    public class ContainerStepTests
    {
        /// <summary>
        /// The bools after max are IsDefault flags, one new option per flag, each pointing back to
        /// the step through ParentStep. For example, Step(true, 1, 1, false, false) is a mandatory
        /// step of exactly one choice with two options and no default.
        /// </summary>
        private static ContainerStepViewModel Step(bool mandatory, int min, int max, params bool[] defaults)
        {
            var step = new ContainerStepViewModel { IsMandatory = mandatory, MinValue = min, MaxValue = max };
            foreach (bool isDefault in defaults)
                step.Options.Add(new OptionChoiceViewModel { IsDefault = isDefault, ParentStep = step });
            return step;
        }

        [Fact]
        public void ToggleOption_SingleChoiceSwapsAndOnlyAnOptionalChoiceCanBeCleared()
        {
            var side = Step(true, 1, 1, false, false);
            side.ToggleOption(side.Options[0]);
            side.ToggleOption(side.Options[1]);
            // Tapping the selected option again does not clear it, since the step would drop below
            // its minimum of one.
            side.ToggleOption(side.Options[1]);
            Assert.Equal(new[] { false, true }, side.Options.Select(o => o.IsSelected));
            Assert.True(side.IsSatisfied);

            var sauce = Step(false, 0, 1, false);
            // With a minimum of 0, the second tap does clear the only choice.
            sauce.ToggleOption(sauce.Options[0]);
            sauce.ToggleOption(sauce.Options[0]);
            Assert.False(sauce.Options[0].IsSelected);
        }

        [Fact]
        public void ToggleOption_MultiChoiceStopsAtMaxValueAndClearsDownToMinValue()
        {
            var toppings = Step(true, 1, 2, false, false, false);
            // The third tap is refused because two options already reach MaxValue, so the
            // selection stays on the first two.
            foreach (var option in toppings.Options)
                toppings.ToggleOption(option);
            Assert.Equal(new[] { true, true, false }, toppings.Options.Select(o => o.IsSelected));

            // Unticking the first option leaves one selected, which MinValue 1 allows; unticking
            // the second as well would leave none, so that tap is ignored.
            toppings.ToggleOption(toppings.Options[0]);
            toppings.ToggleOption(toppings.Options[1]);
            Assert.Equal(new[] { false, true, false }, toppings.Options.Select(o => o.IsSelected));
            Assert.Equal(1, toppings.SelectedCount);
        }

        [Fact]
        public void LoadDefaults_SingleChoiceKeepsOnlyTheFirstDefaultWhichSatisfiesAMandatoryStep()
        {
            // Options 1 and 2 are both defaults, yet a step with MaxValue 1 may select only the
            // first of them.
            var side = Step(true, 1, 1, false, true, true);
            side.LoadDefaults();
            Assert.Equal(new[] { false, true, false }, side.Options.Select(o => o.IsSelected));
            Assert.True(side.IsSatisfied);
        }
    }
}
