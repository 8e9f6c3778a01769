/*
 * STAND-IN for the CashGuard cash machine's API library (the maker's driver that talks to the
 * machine over RS232 or TCP), which no package registry serves. It keeps the registered status and
 * error listeners, which Init answers, but it has no driver to open the
 * machine: Init answers NotAvailable with the connection it was given, and every cash command
 * answers NotInitialized, so the point of sale runs and reports the cash machine as not connected.
 * No level warning or cash session event is ever raised, so their kinds have no values here.
 */
namespace Pos_dk.Services.CashGuard
{
    public static class CashGuardAPI
    {
        /// <summary>State of the machine as reported in status events.</summary>
        public enum Status : short
        {
            Ok = 0,
            Busy = 1,
            Error = 2,
            NoCash = 3
        }

        /// <summary>Who has the machine open.</summary>
        public enum StatusMode : short
        {
            Closed = 0,
            OpenFromCR = 1,
            OpenFromBO = 2,
            OpenByAdmin = 3
        }

        /// <summary>Kind of a cash level warning for one denomination.</summary>
        public enum LevelWarning : short
        {
        }

        /// <summary>Kind of a cash session event.</summary>
        public enum InfoType : short
        {
        }

        /// <summary>Result codes of the commands.</summary>
        public const short ResultOk = 0;
        public const short ResultNotAvailable = -1;
        public const short ResultNotInitialized = -2;

        public delegate void StatusCallback(int amount, Status status, StatusMode mode);
        public delegate void ErrorCallback(int errorCode, string errorText, string extInfo);
        public delegate void LevelWarningCallback(LevelWarning warningType, int denomination, short numberOf, string typeString, string denominationString, string warningMessage, string extInfo);
        public delegate void InformationCallback(string informationMessage);
        public delegate void CashSessionCallback(InfoType infoType, int amount, string extInfo);

        private static StatusCallback _status;
        private static ErrorCallback _error;

        public static short RegisterEventListeners(StatusCallback status, ErrorCallback error, LevelWarningCallback levelWarning,
            InformationCallback information, CashSessionCallback cashSession, out string message)
        {
            _status = status;
            _error = error;
            message = "Event listeners registered";
            return ResultOk;
        }

        public static short Init(string connection, string options, out string message)
        {
            message = "The CashGuard driver is not installed; the connection '" + connection + "' was not opened";
            _error?.Invoke(ResultNotAvailable, message, connection);
            _status?.Invoke(0, Status.Error, StatusMode.Closed);
            return ResultNotAvailable;
        }

        public static short Login(string cashRegisterName, string cashierName, out string message)
            => NotInitialized(out message);

        public static short AmountDue(int amount, string transactionId, out int amountRest, out string message)
        {
            amountRest = amount;
            return NotInitialized(out message);
        }

        public static short Payout(int amount, int insertedAmount, string transactionId, out int amountRest, out string message)
        {
            amountRest = amount;
            return NotInitialized(out message);
        }

        public static short AskPayout(int amount, out int amountRest, out string message)
        {
            amountRest = amount;
            return NotInitialized(out message);
        }

        private static short NotInitialized(out string message)
        {
            message = "CashGuard is not initialized";
            return ResultNotInitialized;
        }
    }
}
