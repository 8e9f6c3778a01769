/*
 * Severity of a log event, numbered 1 to 3: success, warning and error.
 */
namespace Pos_dk.Enums.PosPlus
{
    public enum SupportedPosPlusLogEventTypes
    {
        Success = 1,
        Warning = 2,
        Error = 3
    }
}
