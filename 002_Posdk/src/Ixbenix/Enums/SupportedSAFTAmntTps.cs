using System.ComponentModel.DataAnnotations;

namespace Ixbenix.Enums
{
    public enum SupportedSAFTAmntTps
    {
        [Display(Name = "C – Credit")] C = 1,
        [Display(Name = "D - Debit")] D = 2
    }
}
