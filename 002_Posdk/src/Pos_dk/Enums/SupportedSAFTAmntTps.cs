/*
 * Amount types with the value 1 for credit and 2 for debit, each labelled through Display.
 */
using System.ComponentModel.DataAnnotations;

namespace Pos_dk.Enums
{
    public enum SupportedSAFTAmntTps
    {
        [Display(Name = "C – Credit")] C = 1,
        [Display(Name = "D - Debit")] D = 2
    }
}
