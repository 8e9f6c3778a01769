/*
 * Table colors whose Display Name holds a "#RRGGBB" hex string, for example Red is "#FF0000".
 */
using System.ComponentModel.DataAnnotations;

namespace Pos_dk.Enums
{
    public enum SupportedTableColors
    {
        [Display(Name = "#FFFFFF")]White = 1,
        [Display(Name = "#FF0000")]Red = 2,
        [Display(Name = "#9ACD32")]YellowGreen = 3, 
    }
}
