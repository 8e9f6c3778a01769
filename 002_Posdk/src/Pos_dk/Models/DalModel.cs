/*
 * Plain record of a computer's activation data: ids for the computer, application and activation
 * type, plus optional motherboard, serial number, date and application key strings.
 */
using System;
using System.Reflection.Emit;

namespace Pos_dk.Models
{
    public class DalModel
    {
        public int Id { get; set; }
        public int ComputerId { get; set; }
        public int ApplicationId { get; set; }
        public int ActivationTypeId { get; set; }
        public string? MotherboardId { get; set; }
        public string? SerialNumber { get; set; }
        public string? Date { get; set; }
        public string? ApplicationIdName { get; set; }
        public string? ApplicationKey { get; set; }

    }
}
