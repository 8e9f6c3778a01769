/*
 * Supported scales. Non is 0 and is therefore the default value. The Display names add hyphens
 * where a C# identifier cannot have them, for example ACS_A is shown as "ACS-A" and Kern_TSFB as
 * "Kern-TSFB".
 */
using System.ComponentModel.DataAnnotations;

namespace Pos_dk.Enums
{
    public enum SupportedScales
    {
        [Display(Name = "Non")] Non = 0,
        [Display(Name = "aeADAM")] aeADAM = 1,
        [Display(Name = "RADWAG")] RADWAG = 2,
        [Display(Name = "DIBAL")] DIBAL = 3,
        [Display(Name = "ACS-A")] ACS_A = 4,
        [Display(Name = "Kern-TSFB")] Kern_TSFB = 5,
        [Display(Name = "Datalogic")] Datalogic = 6,
        [Display(Name = "OHAUS-Valor7000")] OHAUS_Valor7000 = 7,
        [Display(Name = "Steinberg_SBS_PW_305C")] Steinberg_SBS_PW_305C = 8
    }
}
