/*
 * Connection settings of one cash machine: service base URL, user name and password.
 */
namespace Pos_dk.Models.CashDro
{
    public class CashDroModel
    {
        public int Id { get; set; }
        public int CashMachineId { get; set; }
        public string BaseUrl { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
