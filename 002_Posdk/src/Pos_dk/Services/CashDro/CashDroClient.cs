/*
 * Plain data holders for a CashDro client: connection and polling settings, a snapshot of an
 * operation's amounts and state, the result of a finished transaction, an error carrying the
 * device's code and message, and one withdrawal piece.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;

namespace Pos_dk.Services.CashDro
{
    public sealed class CashDroClientOptions
    {
        public string BaseUrl { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string PosId { get; set; }

        public string PosUser { get; set; }

        public bool IgnoreServerCertificateErrors { get; set; } = false;

        public TimeSpan PollInterval { get; set; } = TimeSpan.FromSeconds(1);

        public TimeSpan OperationTimeout { get; set; } = TimeSpan.FromMinutes(5);
    }

    public sealed class CashDroOperationStatus
    {
        public string OperationId { get; set; }

        public string RawState { get; set; }

        public CashDroOperationState State { get; set; }

        /// <summary>
        /// Amounts are held as whole cents; the decimal properties below convert them to currency
        /// units.
        /// </summary>
        public int TotalCents { get; set; }

        public int TotalInCents { get; set; }

        public int TotalOutCents { get; set; }

        public int AmountChangeNotAvailableCents { get; set; }

        public bool WithError { get; set; }

        public int PayInProgress { get; set; }

        public int PayOutProgress { get; set; }

        public List<int> Messages { get; set; } = new List<int>();

        /// <summary>
        /// Dividing by the decimal literal 100m keeps the fraction exactly, e.g. 1250 cents gives
        /// 12.50, where integer division would give 12.
        /// </summary>
        public decimal Total => TotalCents / 100m;

        public decimal TotalIn => TotalInCents / 100m;

        public decimal TotalOut => TotalOutCents / 100m;

        public decimal AmountChangeNotAvailable => AmountChangeNotAvailableCents / 100m;
    }

    public sealed class CashDroTransactionResult
    {
        /// <summary>
        /// Held as a long, whereas CashDroOperationStatus.OperationId is a string.
        /// </summary>
        public long OperationId { get; set; }

        public CashDroTransactionType TransactionType { get; set; }

        public CashDroOperationStatus FinalStatus { get; set; }
    }

    public sealed class CashDroException : Exception
    {
        /// <summary>
        /// The invariant culture keeps the code's digits the same in every locale, e.g. code 5 with
        /// "busy" gives "CashDro error 5: busy".
        /// </summary>
        public CashDroException(int code, string message) : base(string.Format(CultureInfo.InvariantCulture, "CashDro error {0}: {1}", code, message))
        {
            this.Code = code;
            // Keeps the bare message apart from Exception.Message, which carries the code prefix.
            this.CashDroErrorMessage = message;
        }

        public int Code { get; private set; }

        public string CashDroErrorMessage { get; private set; }
    }

    public sealed class CashDroWithdrawalPiece
    {
        public int ValueCents { get; set; }

        public int Level { get; set; }

        public bool IsBill { get; set; }
    }
}
