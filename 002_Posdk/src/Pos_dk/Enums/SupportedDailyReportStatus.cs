/*
 * Whether a daily report exists, with the value 1 for created and 2 for not created.
 */
namespace Pos_dk.Enums
{
    public enum SupportedDailyReportStatus
    {
        DailyReportCreated = 1,
        DailyReportNotCreated = 2
    }
}
