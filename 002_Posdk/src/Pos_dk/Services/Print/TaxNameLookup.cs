using Pos_dk.Models;
using System.Collections.Generic;

namespace Pos_dk.Services.Print
{
    /// <summary>
    /// Finds the tax (of GlobalInfo.Taxs) that a line of the invoice's tax totals belongs to.
    /// </summary>
    internal sealed class TaxNameLookup
    {
        public KeyValuePair<int, decimal> tax;

        public bool IsMatch(TaxModel x)
        {
            return x.Id == tax.Key;
        }
    }
}
