using System.Windows.Controls;

namespace Pos_dk.View.HelperView
{
    /// <summary>
    /// UserControl for the prompt dialog. Deliberately dumb — no logic and
    /// no event handlers in code-behind.
    /// </summary>
    public partial class PromptDialogView : UserControl
    {
        public PromptDialogView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Simple DataContext shape: Title + label + mutable Value.
        /// </summary>
        public sealed class PromptDialogVm
        {
            public string Title { get; }
            public string Label { get; }
            public string Value { get; set; }

            public PromptDialogVm(string title, string label, string value)
            {
                Title = title;
                Label = label;
                Value = value;
            }
        }
    }
}
