/*
 * Stand-in for the card terminal SDK (the VIM API of the P400 payment terminal), which no package
 * registry serves: the requests the register builds. Build() throws ArgumentException when a value
 * the request needs is missing. The stand-in terminal itself is in VimApi.cs.
 */
using System;
using System.Collections.Generic;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Common.Credentials;
using Verifone.Vim.Api.Common.Token;

namespace Verifone.Vim.Api.Parameters
{
    internal static class Require
    {
        internal static void Text(string value, string name)
        {
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentException(name + " is required");
        }

        internal static void Value(object value, string name)
        {
            if (value == null)
                throw new ArgumentException(name + " is required");
        }
    }

    public class LoginParameters
    {
        public string EcrId { get; private set; }
        public string SoftwareManufacturer { get; private set; }
        public string SoftwareName { get; private set; }
        public string SoftwareVersion { get; private set; }
        public string EcrSerial { get; private set; }
        public List<EcrCapabilitiesType> EcrCapabilities { get; } = new List<EcrCapabilitiesType>();
        public LanguageType EcrLanguage { get; private set; }
        public int EcrPrinterLineLength { get; private set; }
        public bool PrintMerchantInformationFlag { get; private set; }
        public ProxySoftwareInformation ProxySoftwareInformation { get; private set; }
        public UserPassCredentials GatewayLoginCredentials { get; private set; }

        public class Builder
        {
            private readonly LoginParameters _value = new LoginParameters();

            public Builder EcrId(string ecrId) { _value.EcrId = ecrId; return this; }
            public Builder SoftwareManufacturer(string manufacturer) { _value.SoftwareManufacturer = manufacturer; return this; }
            public Builder SoftwareName(string softwareName) { _value.SoftwareName = softwareName; return this; }
            public Builder SoftwareVersion(string softwareVersion) { _value.SoftwareVersion = softwareVersion; return this; }
            public Builder EcrSerial(string ecrSerial) { _value.EcrSerial = ecrSerial; return this; }
            public Builder AddEcrCapability(EcrCapabilitiesType capability) { _value.EcrCapabilities.Add(capability); return this; }
            public Builder EcrLanguage(LanguageType language) { _value.EcrLanguage = language; return this; }
            public Builder EcrPrinterLineLength(int lineLength) { _value.EcrPrinterLineLength = lineLength; return this; }
            public Builder PrintMerchantInformationFlag(bool flag) { _value.PrintMerchantInformationFlag = flag; return this; }
            public Builder ProxySoftwareInformation(ProxySoftwareInformation information) { _value.ProxySoftwareInformation = information; return this; }
            public Builder GatewayLoginCredentials(UserPassCredentials credentials) { _value.GatewayLoginCredentials = credentials; return this; }

            public LoginParameters Build()
            {
                Require.Text(_value.EcrId, "EcrId");
                Require.Text(_value.SoftwareName, "SoftwareName");
                if (_value.EcrPrinterLineLength < 0)
                    throw new ArgumentException("EcrPrinterLineLength cannot be negative");
                return _value;
            }
        }
    }

    /// <summary>
    /// A request that names only the register (EcrId) it comes from: logout, abort, reconciliation and
    /// reset context. Each is built by its own Builder, e.g. new LogoutParameters.Builder().EcrId(id).Build().
    /// </summary>
    public abstract class EcrIdParameters<T> where T : EcrIdParameters<T>, new()
    {
        public string EcrId { get; private set; }

        public class Builder
        {
            private readonly T _value = new T();

            public Builder EcrId(string ecrId) { _value.EcrId = ecrId; return this; }

            public T Build()
            {
                Require.Text(_value.EcrId, "EcrId");
                return _value;
            }
        }
    }

    public class LogoutParameters : EcrIdParameters<LogoutParameters>
    {
    }

    public class AbortParameters : EcrIdParameters<AbortParameters>
    {
    }

    public class AdminParameters
    {
        public string EcrId { get; private set; }
        public ServiceIdentificationType? ServiceIdentification { get; private set; }

        public class Builder
        {
            private readonly AdminParameters _value = new AdminParameters();

            public Builder EcrId(string ecrId) { _value.EcrId = ecrId; return this; }
            public Builder ServiceIdentification(ServiceIdentificationType service) { _value.ServiceIdentification = service; return this; }

            public AdminParameters Build()
            {
                Require.Text(_value.EcrId, "EcrId");
                Require.Value(_value.ServiceIdentification, "ServiceIdentification");
                return _value;
            }
        }
    }

    public class ReconciliationParameters : EcrIdParameters<ReconciliationParameters>
    {
    }

    public class ResetContextParameters : EcrIdParameters<ResetContextParameters>
    {
    }

    /// <summary>A payment (purchase), refund or reversal, built by the builder of that kind.</summary>
    public class TransactionParameters
    {
        private TransactionParameters(TransactionType transactionType)
        {
            TransactionType = transactionType;
        }

        public TransactionType TransactionType { get; }
        public string EcrId { get; private set; }
        public TransactionId EcrTransactionId { get; private set; }
        public decimal Amount { get; private set; }
        public CurrencyType? Currency { get; private set; }
        public bool ForceOffline { get; private set; }
        public List<TokenRequest> TokenRequests { get; } = new List<TokenRequest>();
        public string TerminalId { get; private set; }
        public TransactionId TerminalTransactionId { get; private set; }

        private static TransactionParameters Checked(TransactionParameters value)
        {
            Require.Text(value.EcrId, "EcrId");
            Require.Value(value.EcrTransactionId, "EcrTransactionId");
            if (value.Amount <= 0)
                throw new ArgumentException("Amount must be greater than zero");
            return value;
        }

        public class PurchaseBuilder
        {
            private readonly TransactionParameters _value = new TransactionParameters(TransactionType.Payment);

            public PurchaseBuilder EcrId(string ecrId) { _value.EcrId = ecrId; return this; }
            public PurchaseBuilder EcrTransactionId(TransactionId id) { _value.EcrTransactionId = id; return this; }
            public PurchaseBuilder Amount(decimal amount) { _value.Amount = amount; return this; }
            public PurchaseBuilder Currency(CurrencyType currency) { _value.Currency = currency; return this; }
            public PurchaseBuilder ForceOffline(bool forceOffline) { _value.ForceOffline = forceOffline; return this; }
            public PurchaseBuilder AddTokenRequest(TokenRequest tokenRequest) { _value.TokenRequests.Add(tokenRequest); return this; }

            public TransactionParameters Build()
            {
                Require.Value(_value.Currency, "Currency");
                return Checked(_value);
            }
        }

        public class RefundBuilder
        {
            private readonly TransactionParameters _value = new TransactionParameters(TransactionType.Refund);

            public RefundBuilder EcrId(string ecrId) { _value.EcrId = ecrId; return this; }
            public RefundBuilder EcrTransactionId(TransactionId id) { _value.EcrTransactionId = id; return this; }
            public RefundBuilder Amount(decimal amount) { _value.Amount = amount; return this; }
            public RefundBuilder Currency(CurrencyType currency) { _value.Currency = currency; return this; }

            public TransactionParameters Build()
            {
                Require.Value(_value.Currency, "Currency");
                return Checked(_value);
            }
        }

        /// <summary>Reverses an earlier transaction, named by the terminal's id and transaction id.</summary>
        public class ReversalBuilder
        {
            private readonly TransactionParameters _value = new TransactionParameters(TransactionType.Reversal);

            public ReversalBuilder EcrId(string ecrId) { _value.EcrId = ecrId; return this; }
            public ReversalBuilder EcrTransactionId(TransactionId id) { _value.EcrTransactionId = id; return this; }
            public ReversalBuilder TerminalId(string terminalId) { _value.TerminalId = terminalId; return this; }
            public ReversalBuilder TerminalTransactionId(TransactionId id) { _value.TerminalTransactionId = id; return this; }
            public ReversalBuilder Amount(decimal amount) { _value.Amount = amount; return this; }

            public TransactionParameters Build()
            {
                Require.Text(_value.TerminalId, "TerminalId");
                Require.Value(_value.TerminalTransactionId, "TerminalTransactionId");
                return Checked(_value);
            }
        }
    }
}
