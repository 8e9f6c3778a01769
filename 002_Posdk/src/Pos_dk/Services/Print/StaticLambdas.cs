using System;
using System.Collections.Generic;

namespace Pos_dk.Services.Print
{
    /// <summary>
    /// Filters used by the invoice printing: TaxFilter keeps the tax totals that are not zero.
    /// </summary>
    internal sealed class StaticLambdas
    {
        public static readonly StaticLambdas Instance = new StaticLambdas();

        public readonly Func<KeyValuePair<int, decimal>, bool> TaxFilter = x => x.Value != 0;
    }
}
