using System.ComponentModel.DataAnnotations;

namespace Ixbenix.Enums
{
    public enum SupportedSAFTEventReportCorr
    {
        [Display(Name = "Delete line")]DeleteLine = 1
    }
}
