/*
 * Holds the data exchanged with a cash machine: the result of a cash payment, a row linking a sale
 * header to a machine operation, and the JSON reply listing the currency pieces the machine holds.
 * The reply classes nest as code and response, then currency, then a list of units, each mapped
 * from lower-case JSON keys by Newtonsoft.Json. Piece values and counts arrive as strings and are
 * turned into numbers by read-only helpers on each unit.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Pos_dk.Models.CashDro
{
    public class CashDroPaymentResultModel
    {
        public bool Success { get; set; }   // true if payment was completed
        public bool Cancelled { get; set; } // true if user cancelled
        public long OperationId { get; set; }
        public decimal Inserted { get; set; }
        public decimal Returned { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class SaleHeaderCashMachineModel
    {
        public int Id { get; set; }
        public int ComputerId { get; set; }
        public int HeaderId { get; set; }
        public long OperationId { get; set; }
        public DateTime Created { get; set; }
        public string Comment { get; set; }
    }

    // ── Response models ────────────────────────────────────────────────

    public class CashDroCurrencyModel
    {
        [JsonProperty("currencyid")]
        public string CurrencyId { get; set; }  // "EUR"

        [JsonProperty("currencyname")]
        public string CurrencyName { get; set; }

        [JsonProperty("units")]
        public List<CashDroPieceItemModel> Units { get; set; }
    }

    public class CashDroPieceItemModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }   // Face value as string in cents e.g. "2000" = €20.00

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("levelrecycler")]
        public string LevelRecycler { get; set; } // Qty in recycler (string!)

        [JsonProperty("levelcasete")]
        public string LevelCasete { get; set; }   // Qty in cassette (string!)

        [JsonProperty("maxpiecesexchange")]
        public string MaxPiecesExchange { get; set; }

        // Helpers for typed access
        public decimal ValueAmount =>
            int.TryParse(Value, out var v) ? v / 100m : 0m;

        /// <summary>
        /// A missing or non-numeric level counts as zero instead of throwing, so a malformed unit
        /// adds nothing to TotalValue.
        /// </summary>
        public int RecyclerCount =>
            int.TryParse(LevelRecycler, out var v) ? v : 0;

        public int CassetteCount =>
            int.TryParse(LevelCasete, out var v) ? v : 0;

        public int TotalCount => RecyclerCount + CassetteCount;

        /// <summary>
        /// Face value times every piece held, e.g. Value "2000", LevelRecycler "3" and LevelCasete
        /// "2" give 20.00 × 5 = 100.00.
        /// </summary>
        public decimal TotalValue => ValueAmount * TotalCount;
    }

    public class CashDroPiecesDataModel
    {
        /// <summary>
        /// The error text sits inside the response object next to Currency, not beside Code.
        /// </summary>
        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }

        [JsonProperty("currency")]
        public CashDroCurrencyModel Currency { get; set; }
    }

    public class CashDroPiecesResponseModel
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("response")]
        public CashDroPiecesDataModel Response { get; set; }
    }
}
