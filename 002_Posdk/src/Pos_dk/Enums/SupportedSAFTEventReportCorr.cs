/*
 * Correction kinds; only deleting a line is defined, with the value 1.
 */
using System.ComponentModel.DataAnnotations;

namespace Pos_dk.Enums
{
    public enum SupportedSAFTEventReportCorr
    {
        [Display(Name = "Delete line")]DeleteLine = 1
    }
}
