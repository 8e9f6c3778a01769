/*
 * Terminal connection and card-reading states numbered 1 to 11; no member has the value 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Pos_dk.Enums
{
    public enum SupportedSwitchIoStatus
    {
        Idle = 1,
        WaitForCard = 2,
        WaitForPin = 3,
        Connecting = 4,
        Connected = 5,
        Disconnected = 6,
        Sending = 7,
        Receiving = 8,
        Finished = 9,
        FinishedPlain = 10,
        READING_CARD_FAILED = 11
    }
}
