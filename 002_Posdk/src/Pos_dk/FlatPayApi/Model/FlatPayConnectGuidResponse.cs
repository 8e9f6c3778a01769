/*
 * Answer of the card-terminal service to a GUID request: the GUID that pairs this register with the
 * merchant's terminals.
 */
namespace Pos_dk.FlatPayApi.Model
{
    public class FlatPayConnectGuidResponse
    {
        public string guid { get; set; }
    }
}
