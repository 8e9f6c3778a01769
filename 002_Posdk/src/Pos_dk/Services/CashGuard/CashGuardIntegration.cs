/*
 * Connects the CashGuard dialog to the cash machine's API: registers the dialog's event handlers
 * with the API (the premium family without, the extended family with information events), opens the
 * connection, logs the cash register in and runs the cash commands (amount due, payout, ask payout).
 * Every command returns the API's result code and message; commands and events are written to the
 * CashGuard log (WindowsCAPI_CS.log in the program's log folder) when verbose logging is on.
 */
using System;
using System.IO;
using System.Windows;
using Pos_dk.Helper;

namespace Pos_dk.Services.CashGuard
{
    /// <summary>
    /// Each instance passes the API's events on to the dialog. The API calls the private On*
    /// methods, which write a line to the shared CashGuard log and then hand the same values to the
    /// delegate the dialog registered. Commands take the same path the other way: each one logs its
    /// call and its result around a single CashGuardAPI call.
    /// </summary>
    public class CashGuardIntegration
    {
        /// <summary>
        /// These are the five handler types the dialog supplies. Their parameter lists match the
        /// On* methods, which are the ones handed to the API, so values reach the dialog as the API
        /// delivered them.
        /// </summary>
        public delegate void CgIntegrationStatusCallDelegate(int amount, CashGuardAPI.Status status, CashGuardAPI.StatusMode mode);
        public delegate void CgIntegrationErrorCallDelegate(int errorCode, string errorText, string extInfo);
        public delegate void CgIntegrationLevelWarningCallDelegate(CashGuardAPI.LevelWarning warningType, int denomination, short numberOf, string typeString, string denominationString, string warningMessage, string extInfo);
        public delegate void CgIntegrationInformationCallDelegate(string informationMessage);
        public delegate void CgIntegrationCashSessionCallDelegate(CashGuardAPI.InfoType infoType, int amount, string extInfo);

        /// <summary>
        /// One writer serves all instances: the first constructor call creates it and later
        /// instances reuse it, so log output from every instance goes to the same file.
        /// </summary>
        private static LogWriter _logWriter;
        /// <summary>
        /// Guards the check-and-create in the constructor, so instances built at the same time on
        /// different threads still create a single writer.
        /// </summary>
        private static readonly object _logLock = new object();

        /// <summary>
        /// The dialog's handlers, overwritten by each Register call. Any of them may be null, which
        /// the On* methods allow for with ?.Invoke.
        /// </summary>
        private CgIntegrationStatusCallDelegate _statusDelegate;
        private CgIntegrationErrorCallDelegate _errorDelegate;
        private CgIntegrationLevelWarningCallDelegate _levelWarningDelegate;
        private CgIntegrationInformationCallDelegate _informationDelegate;
        private CgIntegrationCashSessionCallDelegate _cashSessionDelegate;

        // The API keeps these callbacks; holding them here keeps them alive as long as the integration.
        private CashGuardAPI.StatusCallback _statusCallback;
        private CashGuardAPI.ErrorCallback _errorCallback;
        private CashGuardAPI.LevelWarningCallback _levelWarningCallback;
        private CashGuardAPI.InformationCallback _informationCallback;
        private CashGuardAPI.CashSessionCallback _cashSessionCallback;

        public CashGuardIntegration()
        {
            lock (_logLock)
            {
                // Only the first instance sets the log file and hooks the Exit event. Later
                // instances skip this block, so the Exit handler is attached once.
                if (_logWriter == null)
                {
                    _logWriter = new LogWriter();
                    _logWriter.SetLogfile(Path.Combine(GlobalInfo.EvmeBexLogsPath, "WindowsCAPI_CS.log"));
                    // The writer's thread runs until Shutdown, so it is stopped when the program ends.
                    if (Application.Current != null)
                    {
                        Application.Current.Exit += (s, e) => _logWriter.Shutdown();
                    }
                }
            }
        }

        /// <summary>
        /// The writer is static, so switching verbose logging on any instance changes it for all of
        /// them.
        /// </summary>
        public void SetVerboseLogging(bool on)
        {
            _logWriter.SetVerboseLogging(on);
        }

        /// <summary>Registers the listeners of the premium family (no information events).</summary>
        public void RegisterEventListenersCG(CgIntegrationStatusCallDelegate status, CgIntegrationErrorCallDelegate error,
            CgIntegrationLevelWarningCallDelegate levelWarning, CgIntegrationCashSessionCallDelegate cashSession,
            out short resultCode, out string resultMessage)
        {
            // Passing null for the information handler makes Register give the API a null
            // information callback instead of one that forwards nowhere.
            Register(status, error, levelWarning, null, cashSession, out resultCode, out resultMessage);
        }

        /// <summary>Registers the listeners of the extended family, with information events.</summary>
        public void RegisterEventListeners4CG(CgIntegrationStatusCallDelegate status, CgIntegrationErrorCallDelegate error,
            CgIntegrationLevelWarningCallDelegate levelWarning, CgIntegrationInformationCallDelegate information,
            CgIntegrationCashSessionCallDelegate cashSession, out short resultCode, out string resultMessage)
        {
            Register(status, error, levelWarning, information, cashSession, out resultCode, out resultMessage);
        }

        /// <summary>Opens the connection, e.g. "Type:RS232;Name:COM3".</summary>
        public void InitCG(string connection, string options, out short resultCode, out string resultMessage)
        {
            Log("InitCG " + connection + " " + options);
            // The result code is returned as the API gives it. LogResult also copies any code
            // other than ResultOk to the program's general log.
            resultCode = CashGuardAPI.Init(connection, options, out resultMessage);
            LogResult("InitCG", resultCode, resultMessage);
        }

        public void LoginCG(string cashRegisterName, string cashierName, out short resultCode, out string resultMessage)
        {
            Log("LoginCG " + cashRegisterName + " / " + cashierName);
            resultCode = CashGuardAPI.Login(cashRegisterName, cashierName, out resultMessage);
            LogResult("LoginCG", resultCode, resultMessage);
        }

        /// <summary>Tells the machine the amount (in minor units) the customer has to pay in.</summary>
        public void AmountDueCG(int amount, string transactionId, out int amountRest, out short resultCode, out string resultMessage)
        {
            Log("AmountDueCG " + amount + " transaction " + transactionId);
            // amountRest comes back from the API and goes into the log tag, e.g. a rest of 500
            // logs as "AmountDueCG rest 500 -> code message".
            resultCode = CashGuardAPI.AmountDue(amount, transactionId, out amountRest, out resultMessage);
            LogResult("AmountDueCG rest " + amountRest, resultCode, resultMessage);
        }

        /// <summary>Pays out <paramref name="amount"/> of the <paramref name="insertedAmount"/> paid in (0, 0 pays out all).</summary>
        public void PayoutCG(int amount, int insertedAmount, string transactionId, out int amountRest, out short resultCode, out string resultMessage)
        {
            Log("PayoutCG " + amount + " of inserted " + insertedAmount + " transaction " + transactionId);
            resultCode = CashGuardAPI.Payout(amount, insertedAmount, transactionId, out amountRest, out resultMessage);
            LogResult("PayoutCG rest " + amountRest, resultCode, resultMessage);
        }

        /// <summary>Pays out an amount that is not part of a sale.</summary>
        public void AskPayoutCG(int amount, out int amountRest, out short resultCode, out string resultMessage)
        {
            Log("AskPayoutCG " + amount);
            resultCode = CashGuardAPI.AskPayout(amount, out amountRest, out resultMessage);
            LogResult("AskPayoutCG rest " + amountRest, resultCode, resultMessage);
        }

        /// <summary>
        /// Stores the dialog's handlers before registering, so any event the API raises once
        /// registration succeeds finds them in place. New callback delegates are made on every call
        /// and replace the held ones, so after repeated registration only the latest set is
        /// referenced here.
        /// </summary>
        private void Register(CgIntegrationStatusCallDelegate status, CgIntegrationErrorCallDelegate error,
            CgIntegrationLevelWarningCallDelegate levelWarning, CgIntegrationInformationCallDelegate information,
            CgIntegrationCashSessionCallDelegate cashSession, out short resultCode, out string resultMessage)
        {
            _statusDelegate = status;
            _errorDelegate = error;
            _levelWarningDelegate = levelWarning;
            _informationDelegate = information;
            _cashSessionDelegate = cashSession;

            _statusCallback = OnStatus;
            _errorCallback = OnError;
            _levelWarningCallback = OnLevelWarning;
            // The cast gives the conditional a common type. With no information handler the API
            // receives null for this callback.
            _informationCallback = information != null ? OnInformation : (CashGuardAPI.InformationCallback)null;
            _cashSessionCallback = OnCashSession;

            resultCode = CashGuardAPI.RegisterEventListeners(_statusCallback, _errorCallback, _levelWarningCallback,
                _informationCallback, _cashSessionCallback, out resultMessage);
            // The tag names the public method that was used, told apart by whether an information
            // handler was given.
            LogResult(information != null ? "RegisterEventListeners4CG" : "RegisterEventListenersCG", resultCode, resultMessage);
        }

        private void OnStatus(int amount, CashGuardAPI.Status status, CashGuardAPI.StatusMode mode)
        {
            Log("Status event: amount " + amount + ", " + status + ", " + mode);
            _statusDelegate?.Invoke(amount, status, mode);
        }

        private void OnError(int errorCode, string errorText, string extInfo)
        {
            Log("Error event: " + errorCode + " " + errorText + " " + extInfo);
            // Error events also go to the program's general log, besides the CashGuard log, before
            // the dialog is told.
            GlobalInfo.WriteLog("CashGuard", "Error " + errorCode, errorText + " " + extInfo);
            _errorDelegate?.Invoke(errorCode, errorText, extInfo);
        }

        private void OnLevelWarning(CashGuardAPI.LevelWarning warningType, int denomination, short numberOf, string typeString,
            string denominationString, string warningMessage, string extInfo)
        {
            // The log line shows only the warning type, denomination text, count and message; the
            // dialog still gets all seven values.
            Log("Level warning event: " + warningType + " " + denominationString + " x " + numberOf + " " + warningMessage);
            _levelWarningDelegate?.Invoke(warningType, denomination, numberOf, typeString, denominationString, warningMessage, extInfo);
        }

        private void OnInformation(string informationMessage)
        {
            Log("Information event: " + informationMessage);
            _informationDelegate?.Invoke(informationMessage);
        }

        private void OnCashSession(CashGuardAPI.InfoType infoType, int amount, string extInfo)
        {
            Log("Cash session event: " + infoType + " " + amount + " " + extInfo);
            _cashSessionDelegate?.Invoke(infoType, amount, extInfo);
        }

        /// <summary>
        /// The null check drops the message rather than throwing when no writer exists.
        /// </summary>
        private static void Log(string message)
        {
            _logWriter?.AddMessage(message);
        }

        /// <summary>
        /// Every result goes to the CashGuard log as "command -&gt; code message". Only results
        /// other than ResultOk are also written to the program's general log under "CashGuard".
        /// </summary>
        private static void LogResult(string command, short resultCode, string resultMessage)
        {
            Log(command + " -> " + resultCode + " " + resultMessage);
            if (resultCode != CashGuardAPI.ResultOk)
            {
                GlobalInfo.WriteLog("CashGuard", command, resultCode + " " + resultMessage);
            }
        }
    }
}
