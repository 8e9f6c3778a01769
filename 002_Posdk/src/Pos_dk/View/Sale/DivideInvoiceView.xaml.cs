using System;
using System.Windows;
using System.Windows.Controls;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Interaction logic for DivideInvoiceView.xaml
    /// </summary>
    public partial class DivideInvoiceView : Window
    {
        // Odabrani tip podele
        public string SelectedSplitType { get; private set; }

        // Broj osoba (nullable jer nije uvek relevantan)
        public int? PersonsQuantity { get; private set; }

        // Rezultat samog prozora (Confirm ili Reset)
        public string ResultAction { get; private set; }

        public DivideInvoiceView()
        {
            InitializeComponent();
            LoadPersonsQuantity();
        }

        private void LoadPersonsQuantity()
        {
            // Puni Persons ComboBox sa vrednostima od 2 do 20
            for (int i = 2; i <= 20; i++)
            {
                PersonsQtyComboBox.Items.Add(i);
            }

            // Default vrednost
            PersonsQtyComboBox.SelectedItem = 2;
        }

        private void SplitTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ako je izabran "Split per Person", prikazuje se ComboBox za broj osoba
            var selectedItem = SplitTypeComboBox.SelectedItem as ComboBoxItem;

            if (selectedItem != null)
            {
                var splitType = selectedItem.Tag?.ToString();

                this.PersonsQtyComboBox.Visibility =
                    splitType == "Persons" ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = SplitTypeComboBox.SelectedItem as ComboBoxItem;

            if (selectedItem == null)
            {
                MessageBox.Show("Please choose how you want to divide the invoice.");
                return;
            }

            SelectedSplitType = selectedItem.Tag?.ToString();

            if (SelectedSplitType == "Persons")
            {
                PersonsQuantity = Convert.ToInt32(PersonsQtyComboBox.SelectedItem);
            }
            else
            {
                PersonsQuantity = null;
            }

            ResultAction = "Confirm";
            DialogResult = true;
            Close();
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // Reset =success with empty value and with reset flag
            SelectedSplitType = "Reset";
            PersonsQuantity = null;
            ResultAction = "Reset";
            DialogResult = true;
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Close = no action
            DialogResult = false;
            Close();
        }
    }
}
