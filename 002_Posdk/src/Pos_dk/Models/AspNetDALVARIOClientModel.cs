/*
 * Plain settable data holder for one client record: contact fields, an ApiKey and ApiSecret pair,
 * an active flag, a creation time and a VpnIP string, with no logic of its own.
 */
using System;

namespace Pos_dk.Models
{
    public class AspNetDALVARIOClientModel
    {
        public int Id { get; set; }
        public int AspNetDALVARIOClientHeaderId { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }

        public string PNo { get; set; }

        public string ContactEmail { get; set; }
        public string PhoneNumber
        {
            get; set;
        }
        public string ApiKey { get; set; }
        public string ApiSecret { get; set; }

        public bool IsActive { get; set; }
        public DateTime Created { get; set; }
        public string VpnIP { get; set; }
    }
}
