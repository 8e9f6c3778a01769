/*
 * Plain data holder whose three string properties start empty, so none is null unless set.
 */
namespace Pos_dk.Models
{
    public class EmailTextModel
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string EmailSubject { get; set; } = string.Empty;
        public string EmailBody { get; set; } = string.Empty;


    }
}
