/*
 * One interface text: Name is the control it belongs to (TextBlock..., btn..., cb... and so on)
 * and Language the text in the user's language. The language screen's grid edits Language in
 * place; every assignment after the first one that changes the text marks the row IsChanged, so
 * the first value, the one read from the database, does not count as an edit.
 */
namespace Pos_dk.Models
{
    public class LanguageModel
    {
        private string language;
        private bool languageSet;

        public int Id { get; set; }
        public string Name { get; set; }

        public string Language
        {
            get => language;
            set
            {
                if (languageSet && language != value)
                    IsChanged = true;
                language = value;
                languageSet = true;
            }
        }

        public bool IsChanged { get; set; }
    }
}
