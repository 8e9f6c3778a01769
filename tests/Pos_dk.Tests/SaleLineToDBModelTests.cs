/*
 * Checks how SaleLineToDBModel turns one modifier of a dish into a stored line: its text, its
 * price, total and tax, and the dish's tax id.
 */
using Pos_dk.Models;
using Pos_dk.View.HelperView.Restaurant;
using Xunit;

namespace Pos_dk.Tests
{
    // Saving a restaurant line: each extra on the dish becomes its own stored line.
    public class SaleLineToDBModelTests
    {
        [Fact]
        public void Extra_AddedOneIsChargedAndTaxedAtTheDishRateRemovedOneIsFree()
        {
            var dish = new SaleLineModel { TaxId = 3, TaxPercent = 25m, UnitName = "stk" };

            // The line total is 10 × 2 = 20, and its tax is the 25% share already inside that
            // price: 20 × 25 / 125 = 4; the added extra's name is kept unchanged.
            var cheese = new SaleLineToDBModel(dish, new OrderItemModifierCopy { Name = "+ Cheese", Price = 10m, Quantity = 2, IsAdded = true });
            Assert.Equal("+ Cheese", cheese.Beskrivelse);
            Assert.Equal(new[] { 10m, 20m, 4m }, new[] { cheese.PriceWithTax, cheese.TotalPriceAsIs, cheese.TotalTaxValue });
            Assert.Equal(3, cheese.TaxId);

            // A removed extra gets a "- " before its name and is stored with zero price, total and
            // tax, whatever its own price.
            var onion = new SaleLineToDBModel(dish, new OrderItemModifierCopy { Name = "Onion", Price = 5m, IsAdded = false });
            Assert.Equal("- Onion", onion.Beskrivelse);
            Assert.Equal(new[] { 0m, 0m, 0m }, new[] { onion.PriceWithTax, onion.TotalPriceAsIs, onion.TotalTaxValue });
        }
    }
}
