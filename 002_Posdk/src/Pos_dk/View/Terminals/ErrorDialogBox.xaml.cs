/*
 * Shows a terminal error inside a dialog host. The constructor binds the control to itself and
 * picks a localized title from the company's country id. Setting ErrorMessage updates the bound
 * text and shows or hides a paper icon. The cancel button closes the host and clears the message,
 * which also collapses the icon for the next use.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DocumentFormat.OpenXml.Bibliography;
using Microsoft.Win32;
using Pos_dk.Helper;

namespace Pos_dk.View.Terminals
{
    public partial class ErrorDialogBox : UserControl, INotifyPropertyChanged
    {
        private string title;
        private string errorMessage;
        public ErrorDialogBox()
        {
            InitializeComponent();
            this.DataContext = this;
            // Country id 1 gives "Fejl" and 2 gives "Fel"; every other id, including zero, falls
            // back to "Error". The title is set only here, so a later change of company does not
            // update it.
            if(GlobalInfo.CompanyInfo.CountryId == (int)Enums.SupportedCountries.Denmark)
            {
                Title = "Fejl";
            }
            else if(GlobalInfo.CompanyInfo.CountryId == (int)Enums.SupportedCountries.Sweden)
            {
                Title = "Fel";
            }
            else
            {
                Title = "Error";
            }
        }
        public string Title
        {
            get => title;
            set
            {
                title = value;
                OnPropertyChanged("Title");
            }
        }
        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                errorMessage = value;
                // Case-insensitive substring test: "Printer out of Paper" shows the icon. A null
                // message yields null from the null-conditional, and null is not equal to true, so
                // the icon is hidden.
                if (errorMessage?.ToLower().Contains("paper") == true)
                {
                    PaperIcon.Visibility = Visibility.Visible;
                }
                else
                {
                    PaperIcon.Visibility = Visibility.Collapsed;
                }
                OnPropertyChanged("ErrorMessage");
            }
        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the message after closing resets the paper icon to collapsed, so a reused
            // dialog does not show a stale icon.
            DialogHost.IsOpen = false;
            ErrorMessage = string.Empty;
        }
        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
