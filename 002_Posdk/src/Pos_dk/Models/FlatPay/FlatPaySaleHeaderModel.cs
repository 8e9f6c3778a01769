/*
 * Links a sale header id to a stored response string, together with the card scheme, transaction
 * id and a long receipt number.
 */
namespace Pos_dk.Models.FlatPay
{
    public class FlatPaySaleHeaderModel
    {
        public int Id { get; set; }
        public int SaleHeaderId { get; set; }
        public string FlatpayResponse { get; set; }
        public string CardScheme { get; set; }
        public string TransactionId { get; set; }
        public long ReceiptNumber { get; set; }
    }
}
