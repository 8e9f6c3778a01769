/*
 * One light bookkeeping row for a date. It holds a tax name and value, cash, non-cash, amount and
 * difference, plus payment and tax key/value lists that are also exposed as dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pos_dk.Models;

#region Designer stuff
public class BugforingLightModel
{
    public int Id { get; set; }
    public DateTime Date { get; set; }
    public string TaxName { get; set; }
    public string Description { get; set; }
    public decimal TaxValue { get; set; }
    public decimal Cash { get; set; }
    public decimal Amount { get; set; }
    public decimal Dif { get; set; }
    public decimal NonCash { get; set; }
    public List<KeyValuePair<string, string>> PaymentKeyValueList { get; set; }

    /// <summary>
    /// Builds a new Dictionary on every read, so edits to the result do not reach
    /// PaymentKeyValueList. A null list or a repeated key makes ToDictionary throw.
    /// </summary>
    public Dictionary<string, string> PaymentKeyValueDictionary
    {
        get
        {
            return PaymentKeyValueList.ToDictionary(kv => kv.Key, kv => kv.Value);
        }
    }

    public List<KeyValuePair<string, string>> TaxKeyValueList { get; set; }
    /// <summary>
    /// Same rule as the payment dictionary: it is rebuilt from TaxKeyValueList on each read and
    /// throws on a null list or duplicate keys.
    /// </summary>
    public Dictionary<string, string> TaxKeyValueDictionary
    {
        get
        {
            return TaxKeyValueList.ToDictionary(kv => kv.Key, kv => kv.Value);
        }
    }
}
#endregion
