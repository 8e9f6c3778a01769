/*
 * Treats two sale lines as equal when Id, ItemId, Quantity and TotalPriceAsIs all match. Any null
 * argument makes Equals false, even two nulls, while a null line hashes to 0.
 */
using Pos_dk.Models;
using System.Collections.Generic;

namespace Pos_dk.Helper
{
    public class SaleLineModelComparer : IEqualityComparer<SaleLineModel>
    {
        public bool Equals(SaleLineModel x, SaleLineModel y)
        {
            if (x == null || y == null)
                return false;

            return x.Id == y.Id &&
                   x.ItemId == y.ItemId &&
                   x.Quantity == y.Quantity &&
                   x.TotalPriceAsIs == y.TotalPriceAsIs;
        }
        public int GetHashCode(SaleLineModel obj)
        {
            if (obj == null)
                return 0;

            unchecked
            {
                // Each field goes through the object comparer, so a null field hashes as 0, and
                // the four hashes are mixed by multiplying by 397 and XOR.
                int hash = EqualityComparer<object>.Default.GetHashCode(obj.Id);
                hash = hash * 397 ^ EqualityComparer<object>.Default.GetHashCode(obj.ItemId);
                hash = hash * 397 ^ EqualityComparer<object>.Default.GetHashCode(obj.Quantity);
                hash = hash * 397 ^ EqualityComparer<object>.Default.GetHashCode(obj.TotalPriceAsIs);
                return hash;
            }
        }
    }
}
