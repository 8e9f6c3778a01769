/*
 * Stand-in for the card terminal SDK (the VIM API of the P400 payment terminal), which no package
 * registry serves: the common value types the POS uses. The stand-in terminal itself is in VimApi.cs.
 */
using System;
using System.Collections.Generic;

namespace Verifone.Vim.Api.Common
{
    public enum TransactionType
    {
        Payment,
        Refund,
        Reversal
    }

    public enum CurrencyType
    {
        DKK,
        ISK,
        JPY,
        NOK,
        SEK,
        CHF,
        GBP,
        USD,
        EUR
    }

    public enum ServiceIdentificationType
    {
        Administration,
        ZREPORT
    }

    public enum EcrCapabilitiesType
    {
        Receipt,
        SignatureValidate,
        DisplayLargeSized,
        Input,
        EntryFlags,
        ReceiptExt
    }

    public enum LanguageType
    {
        English
    }

    public enum ReconciliationType
    {
        SaleReconciliation
    }

    /// <summary>The stand-in terminal always answers, so it gives no timeout reason.</summary>
    public enum TimeoutReason
    {
    }

    public enum ErrorType
    {
        Aborted,
        Declined
    }

    /// <summary>An id given to a transaction by the register or by the terminal, with its time.</summary>
    public class TransactionId
    {
        public TransactionId(string id, DateTime timeStamp)
        {
            Id = id;
            TimeStamp = timeStamp;
        }

        public string Id { get; }
        public DateTime TimeStamp { get; }
    }

    public class ProxySoftwareInformation
    {
        public string ApplicationName { get; private set; }
        public string SoftwareVersion { get; private set; }

        public class Builder
        {
            private readonly ProxySoftwareInformation _value = new ProxySoftwareInformation();

            public Builder ApplicationName(string applicationName) { _value.ApplicationName = applicationName; return this; }
            public Builder SoftwareVersion(string softwareVersion) { _value.SoftwareVersion = softwareVersion; return this; }

            public ProxySoftwareInformation Build()
            {
                if (string.IsNullOrEmpty(_value.ApplicationName))
                    throw new ArgumentException("ApplicationName is required");
                return _value;
            }
        }
    }

    public class Card
    {
        public string AID { get; internal set; }
    }

    /// <summary>Present on every approved transaction; the register only checks that it is there.</summary>
    public class AmountDetails
    {
    }

    public class TransactionData
    {
        public Card Card { get; internal set; }
        public AmountDetails AmountDetails { get; internal set; }
    }

    public class CardData
    {
        public string PaymentBrand { get; internal set; }
    }

    public class PaymentInstrumentData
    {
        public CardData CardData { get; internal set; }
    }
}

namespace Verifone.Vim.Api.Common.Content
{
    public class ContentText
    {
        public ContentText(string plainText)
        {
            PlainText = plainText;
        }

        public string PlainText { get; }
    }
}

namespace Verifone.Vim.Api.Common.Credentials
{
    public class UserPassCredentials
    {
        public string UserId { get; private set; }
        public string Password { get; private set; }

        public class Builder
        {
            private readonly UserPassCredentials _value = new UserPassCredentials();

            public Builder UserId(string userId) { _value.UserId = userId; return this; }
            public Builder Password(string password) { _value.Password = password; return this; }

            public UserPassCredentials Build()
            {
                if (string.IsNullOrEmpty(_value.UserId))
                    throw new ArgumentException("UserId is required");
                return _value;
            }
        }
    }
}

namespace Verifone.Vim.Api.Common.Token
{
    public enum TokenType
    {
        UNIQUE
    }

    public class TokenRequest
    {
        public TokenType Type { get; private set; }

        public class Builder
        {
            private readonly TokenRequest _value = new TokenRequest();

            public Builder Type(TokenType type) { _value.Type = type; return this; }
            public TokenRequest Build() { return _value; }
        }
    }
}

namespace Verifone.Vim.Api.Common.Receipt
{
    using Verifone.Vim.Api.Common.Content;

    public enum ReceiptFormatType
    {
        Plain
    }

    public enum ReceiptDocumentType
    {
        Customer
    }

    public class ReceiptContent
    {
        public ReceiptFormatType Format { get; internal set; }
        public ContentText Text { get; internal set; }
    }

    public class Receipt
    {
        public ReceiptDocumentType DocumentType { get; internal set; }
        public bool SignatureRequired { get; internal set; }
        public ReceiptContent Content { get; internal set; }
    }
}

namespace Verifone.Vim.Api.Common.TransactionTotals
{
    public enum PaymentInstrumentType
    {
        Card
    }

    public enum TransactionTotalType
    {
        Debit,
        Credit
    }

    /// <summary>Totals of one card brand in one currency since the last closed batch.</summary>
    public class TransactionTotal
    {
        public PaymentInstrumentType PaymentInstrumentType { get; internal set; }
        public string HostReconciliationId { get; internal set; }
        public string CardBrand { get; internal set; }
        public CurrencyType PaymentCurrency { get; internal set; }
        public List<PaymentTotal> PaymentTotals { get; internal set; }
    }

    public class PaymentTotal
    {
        public TransactionTotalType TransactionTotalType { get; internal set; }
        public int TransactionCount { get; internal set; }
        public decimal TransactionAmount { get; internal set; }
    }
}
