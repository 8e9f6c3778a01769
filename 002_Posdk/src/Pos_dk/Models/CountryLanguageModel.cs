/*
 * A plain pair of string Key and string Value, with no change notification.
 */
namespace Pos_dk.Models
{
    public class CountryLanguageModel
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
