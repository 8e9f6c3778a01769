/*
 * Sale units numbered 1 to 9, from piece through list.
 */
using System.Collections.Generic;

namespace Pos_dk.Enums
{
    public enum SupportedUnits
    {
        Piece = 1,
        Weight = 2,
        Box = 3,
        Time = 4,
        KM = 5,
        M = 6,
        Liter = 7,
        Mil = 8,
        List = 9,

    }
}
