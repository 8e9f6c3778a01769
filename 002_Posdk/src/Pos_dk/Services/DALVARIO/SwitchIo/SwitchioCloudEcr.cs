/*
 * Defines the data shapes for a cloud ECR card-payment integration: connection settings, the full
 * result of a payment call with nested EMV and currency-conversion details, transaction and
 * terminal status, batch and X-report totals, and an exception that tags failures with a step name
 * and HTTP status. Apart from the computed net amount and the exception's message formatting,
 * these are plain property bags. None of the types calls another; they only nest, as the result
 * holds EMV, conversion and batch-total objects.
 */
using Pos_dk.Helper;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Pos_dk.Services.DALVARIO.SwitchIo;

/// <summary>
/// Holds the credentials and terminal identity for the connection, plus an optional client
/// certificate for mutual TLS, given either as raw PFX bytes or as a file path with a password.
/// </summary>
public sealed class SwitchioCloudEcrSettings
{
    public string BaseUrl { get; set; }
    
    public string Username { get; set; }
    
    // from Switchio
    public string Password { get; set; }
    
    // from Switchio
    public string Network { get; set; }
    
    // from Switchio
    public string TerminalId { get; set; }
    
    // from Switchio
    public string Secret { get; set; }


    // Optional
    public string CashRegisterId { get; set; }

    /// <summary>
    /// Optional: Main app provides mTLS client certificate for CloudEcr.
    /// </summary>
    public byte[]? ClientCertificatePfxBytes { get; set; }
    /// <summary>
    /// Alternative to ClientCertificatePfxBytes; nothing in this class enforces that only one of
    /// the two is set.
    /// </summary>
    public string? ClientCertificatePfxPath { get; set; }
    /// <summary>
    /// Password used to open the PFX, whether it comes from bytes or from a path.
    /// </summary>
    public string? ClientCertificatePfxPassword { get; set; }
}


/// <summary>
/// One flat shape for every kind of reply, so fields a given reply lacks stay at their defaults:
/// null for strings and objects, 0 for numbers, false for flags. A zero Amount can therefore mean
/// either "absent" or a real zero.
/// </summary>
public sealed class SwitchioCloudEcrResult
{
    /// <summary>
    /// Outcome text and numeric code from the API layer, kept apart from the card network's
    /// ResponseCode and ResponseMessage.
    /// </summary>
    public string? ApiMessage { get; set; }

    // Common
    public int ApiRc { get; set; }

    // Auth: "rc": 47
    public bool IsConfirmNeeded { get; set; }

    // Transaction
    public string? TransactionId { get; set; }

    // "transactionType": "Sale" | "Refund"
    public string? TransactionType { get; set; }

    // "aid": "A0000000421010"
    public string? Aid { get; set; }

    // "amount": 888.48
    public decimal Amount { get; set; }

    // "appLabel": "DiNA BILBA 1"
    public string? AppLabel { get; set; }

    // "authCode": "201121"
    public string? AuthCode { get; set; }

    // "reversal": false
    public bool Reversal { get; set; }

    // "brand": "DINA-CARD" | "Mastercard"
    public string? Brand { get; set; }

    // "currency": 978
    public int Currency { get; set; }

    // "dateTimeTerminal": "2021-11-20T15:28:48.236+00:00"
    public string? DateTimeTerminal { get; set; }

    // "dateTimeServer": "2021-11-20T15:28:48.470+00:00"
    public string? DateTimeServer { get; set; }

    // "emvResponseData"
    public EmvResponseData? EmvResponseData { get; set; }

    // "expiration": "YYMM"
    public string? Expiration { get; set; }

    // "invoiceNumber": "00000088"
    public string? InvoiceNumber { get; set; }

    // "responseCode": "P203"
    public string? ResponseCode { get; set; }

    // "responseMessage": "UNABLE TO DISPENSE, NOT ENOUGH MONEY IN CASH RECYCLER PLEASE SEE SUPERVISOR"
    public string? ResponseMessage { get; set; }

    // "terminalIdAcquirer": "50280138"
    public string? TerminalIdAcquirer { get; set; }

    // "terminalIdIssuer": "50280138"
    public string? TerminalIdIssuer { get; set; }

    // "merchantIdAcquirer": "..."
    public string? MerchantIdAcquirer { get; set; }

    // "merchantIdIssuer": "..."
    public string? MerchantIdIssuer { get; set; }

    // "pan": "0268829011...2003"
    public string? Pan { get; set; }

    // "tokens": ["..."]
    public List<string>? Tokens { get; set; }

    // "panSequenceNumber": "001"
    public string? PanSequenceNumber { get; set; }

    // "aosa": "IGL"
    public string? Aosa { get; set; }

    // Messages from terminal
    public string? CardHolderMessage { get; set; }
    /// <summary>
    /// Terminal display texts: CardHolderMessage is meant for the payer and MerchantMessage for the
    /// cashier.
    /// </summary>
    public string? MerchantMessage { get; set; }

    // "transactionReference": "20241106162523018"
    public string? TransactionReference { get; set; }

    /// <summary>"availableBalance": 16577.1</summary>
    public decimal AvailableBalance { get; set; }

    /// <summary>"sequenceNumber": 195236658</summary>
    public long SequenceNumber { get; set; }

    /// <summary> "cvmTypeList": [] </summary>
    public List<string>? CvmTypeList { get; set; }


    /// <summary>"cardInputType": "EMV[CONTACT]"</summary>
    public string? CardInputType { get; set; }

    /// <summary>"reversed": false</summary>
    public bool IsReversed { get; set; }

    /// <summary>"tipAmount": 0 / 0</summary>
    public decimal TipAmount { get; set; }

    /// <summary>"refundId": null</summary>
    public string? RefundId { get; set; }

    /// <summary>"par": "80A10000361101157355AE252178..."</summary>
    public string? Par { get; set; }

    /// <summary>"monetToken": "..."</summary>
    public string? MonetToken { get; set; }

    /// <summary>"cardToken": "..."</summary>
    public string? CardToken { get; set; }

    // Currency conversion / DCC
    public DccOffer? DccOffer { get; set; }
    /// <summary>
    /// The conversion outcome as text, kept next to the DccOffer object that describes the offer
    /// itself.
    /// </summary>
    public string? DccResult { get; set; }

    /// <summary>"surcharge": 0.0</summary>
    public decimal Surcharge { get; set; }

    /// <summary>"externalTransactionId": "…"</summary>
    public string? ExternalTransactionId { get; set; }

    /// <summary>"conto": ...</summary>
    public string? Conto { get; set; }

    /// <summary>Read transaction batchTotals object.</summary>
    public SwitchioCloudEcrBatchTotals? BatchTotals { get; set; }

}

/// <summary>
/// Nested EMV details taken from the card's authorisation reply.
/// </summary>
public sealed class EmvResponseData
{
    public string? SmartCardScheme { get; set; }
    public string? AuthorisationResponseCode { get; set; }
    public string? IssuerAuthenticationData { get; set; }
}

/// <summary>
/// Amounts and rates are kept as integers with separate exponent fields; no property here applies
/// an exponent, so callers must scale the values themselves.
/// </summary>
public sealed class DccOffer
{
    public string? Type { get; set; }
    public string? Currency { get; set; }
    public int AmountExponent { get; set; }
    public long ConvertedAmount { get; set; }
    public int RateExponent { get; set; }
    public long Rate { get; set; }
    public string? Language { get; set; }
    public int EcbRateExponent { get; set; }
    public int EcbRate { get; set; }
    public int Markup { get; set; }
    public int CurrencyCode { get; set; }
}

/// <summary>
/// The minimal status of one transaction: its id paired with a status string.
/// </summary>
public sealed class SwitchioCloudEcrStatus
{
    public string? TransactionId { get; set; }
    public string? Status { get; set; }
}

/// <summary>
/// Terminal reachability is given two ways, as a numeric flag and as text; nothing here keeps the
/// two in step.
/// </summary>
public sealed class SwitchioCloudEcrTerminalStatus
{
    public string? TerminalId { get; set; }
    public string? DateTime { get; set; }
    public int IsOnline { get; set; }        // 0 / 1
    public string? OnlineStatus { get; set; }   // ONLINE / OFFLINE
}


// --- outside SwitchioCloudEcrResult ---

public sealed class SwitchioCloudEcrBatchTotals
{
    /// <summary>
    /// Counts are int and amounts are long, in the API's unscaled units; the class does not convert
    /// them to decimal.
    /// </summary>
    public int BatchNumber { get; set; }
    public int ShiftNumber { get; set; }

    public int DebitsCount { get; set; }
    public long DebitsAmount { get; set; }

    public int CreditsCount { get; set; }
    public long CreditsAmount { get; set; }

    public int AdjsCount { get; set; }
    public long AdjsAmount { get; set; }
}

/// <summary>
/// One transaction as a type string plus an integer amount, in the same long units as the totals
/// classes.
/// </summary>
public sealed class SwitchioCloudEcrTransactionItem
{
    public string? TransactionType { get; set; }
    public long Amount { get; set; }
}

/// <summary>
/// Totals for an X report; TotalCount is stored on its own and is not derived from the three
/// per-type counts.
/// </summary>
public sealed class SwitchioCloudEcrXReportTotals
{
    public int TotalCount { get; set; }

    public int SalesCount { get; set; }
    public long SalesAmount { get; set; }

    public int RefundCount { get; set; }
    public long RefundAmount { get; set; }

    public int AdjustCount { get; set; }
    /// <summary>
    /// NetAmount is recomputed on every read: sales 10000, refunds 2500 and adjustments -300 give
    /// 7200.
    /// </summary>
    public long AdjustAmount { get; set; }

    // Net = Sales - Refund + Adjust
    public long NetAmount => SalesAmount - RefundAmount + AdjustAmount;
}

/// <summary>
/// Carries the failing step and HTTP status as properties, so callers can branch on them without
/// parsing the message.
/// </summary>
public sealed class SwitchioCloudEcrException : Exception
{
    public string Step { get; }
    public int? StatusCode { get; }

    /// <summary>
    /// Builds the message from its parts: step "Auth", status 401 and "Unauthorized" give "[Auth]
    /// HTTP 401: Unauthorized"; a null status prints "HTTP ?".
    /// </summary>
    public SwitchioCloudEcrException(string step, int? statusCode, string message)
        : base($"[{step}] HTTP {statusCode?.ToString() ?? "?"}: {message}")
    {
        Step = step;
        // Null stays null here, even though the message shows "?", so a failure without an HTTP
        // reply stays distinguishable.
        StatusCode = statusCode;
    }
}
