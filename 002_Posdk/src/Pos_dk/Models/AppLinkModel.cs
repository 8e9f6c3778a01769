/*
 * Plain data holder for a link: an id, display name, path and flag.
 */
namespace Pos_dk.Models
{
    internal class AppLinkModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public bool IsUrl { get; set; }
    }
}
