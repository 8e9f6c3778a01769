/*
 * Holds a licence's activation type, RemaindDays count and an optional expiry date that may be
 * null.
 */
using Pos_dk.Enums;
using System;

namespace Pos_dk.Models
{
    public class LicenseModel
    {
        public SupportedActivationTypes Type { get; set; }
        public int RemaindDays { get; set; }
        public DateTime? ExpireDate { get; set; }
    }
}
