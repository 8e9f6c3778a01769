/*
 * Log event kinds numbered 1 to 5; only DeleteLine has a Display attribute, and its name is empty.
 */
using System.ComponentModel.DataAnnotations;

namespace Pos_dk.Enums
{
    public enum SupportedLogEvents
    {
        [Display(Name = "")]DeleteLine = 1,
        DeleteMultiLines = 2,
        OpenTableClick = 3,
        CloseTableClick = 4,
        OpenEditItem = 5,
    }
}
