/*
 * Holds receipt content as untyped objects, a list of order lines and one bottom-line object, both
 * created by the constructor so neither starts as null.
 */
using System.Collections.Generic;

namespace Pos_dk.Models.Mobilepay 
{
    /// <summary>
    /// Represents a receipt associated with a Mobile Pay transaction.
    /// </summary>
    public class MP_ReceiptModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MP_ReceiptModel"/> class.
        /// </summary>
        public MP_ReceiptModel()
        {
            // Starts as an empty list; because its elements are typed object, any shape can be
            // added and nothing here checks it.
            orderLines = new List<object>();
            bottomLine = new object();
        }

        /// <summary>
        /// Gets or sets the list of order lines associated with the receipt.
        /// </summary>
        public List<object> orderLines { get; set; }

        /// <summary>
        /// Gets or sets the bottom line of the receipt.
        /// </summary>
        public object bottomLine { get; set; }
    }
}
