using System.Windows;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Asks the cashier whether a blocked action (e.g. selling under an age limit) shall go
    /// through anyway, and whether the employee has checked the customer.
    /// </summary>
    public partial class ForceActionForm : Window
    {
        /// <summary>True when the cashier chose to go through with the action.</summary>
        public bool IsForce { get; private set; }

        /// <summary>True when the cashier ticked that the employee has checked the customer.</summary>
        public bool employeeCheckProperty { get; private set; }

        public ForceActionForm(string action)
        {
            InitializeComponent();
            TextBlockAction.Text = action;
        }

        private void Force_Click(object sender, RoutedEventArgs e)
        {
            IsForce = true;
            employeeCheckProperty = CheckBoxEmployeeCheck.IsChecked == true;
            DialogResult = true;
        }
    }
}
