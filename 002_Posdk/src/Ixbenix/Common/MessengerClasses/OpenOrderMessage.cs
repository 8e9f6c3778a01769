using System.Collections.Generic;
using Ixbenix.Models;

namespace Ixbenix.Common.MessengerClasses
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
