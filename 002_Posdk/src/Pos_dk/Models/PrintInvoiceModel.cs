/*
 * Bundles everything needed to print one invoice: sale header and lines, customer, company info, a
 * tax dictionary keyed by int, and an optional FlatPay header. The null! defaults mark
 * non-nullable members that still start out null until assigned.
 */
using Pos_dk.Models.FlatPay;
using System.Collections.Generic;

namespace Pos_dk.Models
{
    public class PrintInvoiceModel
    {
        public SaleHeaderModel Header { get; set; } = null!;
        public List<SaleLineModel> Lines { get; set; } = null!;
        public CustomerModel Customer { get; set; } = null!;
        public Dictionary<int, decimal> Taxs { get; set; } = null!;
        public FlatPaySaleHeaderModel? FlatPay { get; set; }
        public CompanyModel CompanyInfo { get; set; } = null!;
    }
}
