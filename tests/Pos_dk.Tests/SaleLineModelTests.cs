/*
 * Checks that a SaleLineModel keeps Total in step with its price, quantity and modifiers, and that
 * Clone carries the price and total over. The change tests record every PropertyChanged name
 * before mutating the line, then check both the new Total and that "Total" was among the names
 * raised.
 */
using System.Collections.Generic;
using Pos_dk.Models;
using Pos_dk.View.HelperView.Restaurant;
using Xunit;

namespace Pos_dk.Tests
{
    // A sale line on screen: the order total is summed again when a line announces Total.
    public class SaleLineModelTests
    {
        [Fact]
        public void AddingAModifier_AnnouncesTotal()
        {
            var line = new SaleLineModel { Quantity = 1, PriceWithTax = 50m };
            var changed = new List<string>();
            line.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // A quantity of 1 at 50 plus an added 10 extra gives 60, and adding to the Modifiers
            // collection alone, with no property set, must be enough to raise Total.
            line.Modifiers.Add(new OrderItemModifierCopy { Name = "Cheese", Price = 10m, IsAdded = true });

            Assert.Equal(60m, line.Total);
            Assert.Contains("Total", changed);
        }

        [Fact]
        public void ChangingPriceWithTax_AnnouncesTotal()
        {
            var line = new SaleLineModel { Quantity = 2, PriceWithTax = 50m };
            var changed = new List<string>();
            line.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // With the quantity left at 2, the new unit price gives 2 × 40 = 80.
            line.PriceWithTax = 40m;

            Assert.Equal(80m, line.Total);
            Assert.Contains("Total", changed);
        }

        [Fact]
        public void Clone_KeepsTheUnitPriceAndTotal()
        {
            var line = new SaleLineModel { Quantity = 2, PriceWithTax = 50m };

            // The clone's total must come out as 2 × 50 = 100, so it keeps the quantity as well as
            // the unit price.
            SaleLineModel clone = line.Clone();

            Assert.Equal(50m, clone.PriceWithTax);
            Assert.Equal(100m, clone.Total);
        }
    }
}
