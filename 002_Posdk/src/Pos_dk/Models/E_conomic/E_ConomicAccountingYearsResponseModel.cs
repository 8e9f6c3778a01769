/*
 * Request and response shapes for posting accounting entries. EconomicApiRequestBodyModel ties
 * together an accounting year, a journal, an optional voucher number and an entries object, which
 * holds an array of finance vouchers. Each finance voucher points to nested account, currency,
 * VAT-code and voucher objects. The member names are camelCase as written, so a serializer that
 * keeps member names emits them unchanged. None of the classes contain any logic.
 */
using System.Collections.Generic;

namespace Pos_dk.Models.E_conomic
{
    public class EconomicAccountingYearsResponseModel
    {
        public List<EconomicAccountingYearModel> collection { get; set; }
    }

    public class EconomicVoucherModel
    {
        public int voucherNumber { get; set; }
    }
    public class EconomicApiRequestBodyModel
    {
        public EconomicAccountingYearModel accountingYear { get; set; }
        public EconomicEntriesModel entries { get; set; }
        public EconomicJournalModel journal { get; set; }
        /// <summary>
        /// Nullable, so a caller can leave the voucher number unset instead of sending 0.
        /// </summary>
        public int? voucherNumber { get; set; }
    }

    public class EconomicContraVatAccountModel
    {
        public string vatCode { get; set; }
    }

    public class EconomicAccountingYearModel
    {
        /// <summary>
        /// The year and both dates are strings, so the model does no date formatting and callers
        /// must supply the text form.
        /// </summary>
        public string year { get; set; }
        public string fromDate { get; set; }
        public string toDate { get; set; }
    }
    public class EconomicAccountModel
    {
        public int accountNumber { get; set; }
    }
    public class EconomicCurrencyModel
    {
        public string code { get; set; }
    }
    public class EconomicFinanceVoucherModel
    {
        public decimal amount { get; set; }
        public string text { get; set; }
        /// <summary>
        /// Every new instance starts with type "financeVoucher" unless a caller overwrites it.
        /// </summary>
        public string type { get; set; } = "financeVoucher";
        public EconomicAccountModel account { get; set; }
        public EconomicCurrencyModel currency { get; set; }
        public string date { get; set; }
        public EconomicContraVatAccountModel vatAccount { get; set; }
        public EconomicVoucherModel voucher { get; set; }
    }
    public class EconomicSupplierModel
    {
        public int supplierNumber { get; set; }
        public string Self { get; set; }
    }
    public class EconomicJournalModel
    {
        public int journalNumber { get; set; }
        public string self { get; set; }
    }

    public class EconomicEntriesModel
    {
        public EconomicFinanceVoucherModel[] financeVouchers { get; set; }
    }

    public class EconomicSupplierInvoiceModel
    {
        public EconomicSupplierModel supplier { get; set; }
        /// <summary>
        /// The amount is double here, unlike the decimal amount of EconomicFinanceVoucherModel, so
        /// values carry binary floating-point rounding.
        /// </summary>
        public double amount { get; set; }
        public string supplierInvoiceNumber { get; set; }
        public string text { get; set; }
        public EconomicAccountModel account { get; set; }
        public EconomicAccountModel contraAccount { get; set; }
        public EconomicCurrencyModel currency { get; set; }
        public string date { get; set; }
        /// <summary>
        /// The type has no default here, unlike EconomicFinanceVoucherModel.type, so it stays null
        /// until set.
        /// </summary>
        public string type { get; set; }
        public EconomicContraVatAccountModel contraVatAccount { get; set; }
        public string dueDate { get; set; }


    }
}
