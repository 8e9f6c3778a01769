/*
 * Terminal kinds. None is 0, which is also the default value of an unset field of this enum type.
 */
namespace Pos_dk.Common
{
        public enum SupportedTerminals
        {
            None = 0,
            VerifoneP400 = 1,
            Verifone_VX820_Yomani = 2,
            FlatPay = 3,
            DALVARIO = 4,
            DALVARIOGateway = 5
        }
    }
