/*
 * Loading window with no logic of its own; the constructor only builds the XAML-defined content.
 */
using System.Windows;

namespace Pos_dk.View
{
    /// <summary>
    /// Interaction logic for LoaderWindow.xaml
    /// </summary>
    public partial class LoaderWindow : Window
    {
        public LoaderWindow()
        {
            InitializeComponent();
        }

    }

}
