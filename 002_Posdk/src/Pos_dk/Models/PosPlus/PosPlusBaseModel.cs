/*
 * Connection settings for each computer: the cash register name, base URL, corporate id, user and
 * password, auth token, application package and control unit serial, all as strings.
 */
namespace Pos_dk.Models.PosPlus
{
    public class PosPlusBaseModel
    {
        public int Id { get; set; }
        public int ComputerId { get; set; }
        public string CashRegisterName { get; set; }
        public string BaseUrl { get; set; }
        public string CorporateId { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string AuthToken { get; set; }
        public string ApplicationPackage { get; set; }
        public string ControlUnitSerial { get; set; }
    }
}
