/*
 * Line types numbered 1 to 6, from sale through gift certificate.
 */
namespace Pos_dk.Enums
{
    public enum SupportedSAFTLineType
    {
        Sale = 1,
        Correction = 2,
        Returns = 3,
        Booking = 4,
        Deposit = 5,
        GiftCertificate = 6
    }
}
