/*
 * Pairs a terminal's integer Id with its Name text.
 */
namespace Pos_dk.Models
{
    public class TerminalModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
