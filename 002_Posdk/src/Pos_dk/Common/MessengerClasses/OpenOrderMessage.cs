/*
 * Carries a list of sale lines and a sale header, set once in the constructor and read-only after
 * that. The list is stored as given, so later changes made through the caller's reference show
 * through.
 */
using System.Collections.Generic;
using Pos_dk.Models;

namespace Pos_dk.Common.MessengerClasses
{
    public class OpenOrderMessage
    {
        public OpenOrderMessage(List<SaleLineModel> saleLines, SaleHeaderModel saleHeader)
        {
            SaleLines = saleLines;
            SaleHeader = saleHeader;
        }
        public List<SaleLineModel> SaleLines { get; }
        public SaleHeaderModel SaleHeader { get; }
    }
}
