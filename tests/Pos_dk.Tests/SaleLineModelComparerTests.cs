using System.Collections.Generic;
using System.Linq;
using Pos_dk.Helper;
using Pos_dk.Models;
using Xunit;

namespace Pos_dk.Tests
{
    // After a failed card payment the sale is saved from the terminal's history only when the
    // current lines still match the lines of that payment (same line, item, quantity and total).
    public class SaleLineModelComparerTests
    {
        private static List<SaleLineModel> Lines() => new List<SaleLineModel>
        {
            new SaleLineModel { Id = 1, ItemId = 10, Quantity = 2, TotalPriceAsIs = 50m, Description = "Cola" },
            new SaleLineModel { Id = 2, ItemId = 11, Quantity = 1, TotalPriceAsIs = 20m, Description = "Chips" },
        };

        [Fact]
        public void SameLinesMatchWhateverTheirTextAndAChangedQuantityOrPriceDoesNot()
        {
            var comparer = new SaleLineModelComparer();
            List<SaleLineModel> paid = Lines();

            List<SaleLineModel> current = Lines();
            current[0].Description = "Cola 0,5 l";
            Assert.True(current.SequenceEqual(paid, comparer));

            current[1].Quantity = 2;
            Assert.False(current.SequenceEqual(paid, comparer));

            current = Lines();
            current[0].TotalPriceAsIs = 45m;
            Assert.False(current.SequenceEqual(paid, comparer));
        }
    }
}
