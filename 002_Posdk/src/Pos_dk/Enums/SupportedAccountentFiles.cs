/*
 * Export file formats numbered 1 to 4; each Display attribute gives the human-readable label.
 */
using System.ComponentModel.DataAnnotations;

namespace Pos_dk.Enums
{
    public enum SupportedAccountentFiles
    {
        [Display(Name = "Si File")] SiFile = 1,
        [Display(Name = "CSV")] CSV = 2,
        [Display(Name = "CSV with balance")] CSVWithBalance = 3,
        [Display(Name = "PDF")] PDF = 4
    }
}
