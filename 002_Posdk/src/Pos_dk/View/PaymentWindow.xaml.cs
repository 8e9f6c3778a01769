using MaterialDesignThemes.Wpf;
using Pos_dk.Helper;
using Pos_dk.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Pos_dk.View
{
    public partial class PaymentWindow : Window
    {
        private double minimumHeight = 82D;
        public PaymentWindow(int saleOrCredit, List<ComputerPaymentModel>? payments = null)
        {
            InitializeComponent();
            localPayments = new List<PaymentModel>();
            AddDynamicGridsForButtons(saleOrCredit, payments).GetAwaiter().GetResult();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            PaymentResult = new PaymentModel();
            this.DialogResult = false;  // Closing the dialog with false to indicate no payment selected.
            this.Close();
        }

        public PaymentModel PaymentResult { get; private set; }

        private void btnPayment_Click(object sender, RoutedEventArgs e)
        {
            // Disable the button to prevent multiple clicks
            Button button = (Button)sender;
            button.IsEnabled = false;

            try
            {
                Button btn = sender as Button;
                this.PaymentResult = localPayments.FirstOrDefault(x => x.Id == int.Parse(btn.CommandParameter.ToString()));

                if (localPayments.Any(x => (!x.IsRevenue || x.IsExternalGiftCard) && x.Id == PaymentResult.Id))
                {
                    if (giftCardGrid.Visibility is Visibility.Visible)
                    {
                        giftCardGrid.Visibility = Visibility.Hidden;

                        this.Height -= 140;
                    }
                    else
                    {
                        // set active
                        giftCardGrid.Visibility = Visibility.Visible;
                        this.tbInput.Text = Generate13DigitId();

                        this.Height += 140;
                    }
                }
                else
                {
                    // Closing the dialog and returning the selected PaymentModel
                    this.DialogResult = true;
                    this.Close();
                }
            }
            finally
            {
                // Re-enable the button after processing
                button.IsEnabled = true;
            }
        }

        public List<PaymentModel> localPayments { get; set; }

        public static string Generate13DigitId()
        {
            char[] digits = new char[13];
            byte[] buffer = new byte[1];

            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                for (int i = 0; i < digits.Length; i++)
                {
                    int digit;
                    do
                    {
                        rng.GetBytes(buffer);
                        digit = buffer[0] < 250 ? buffer[0] % 10 : -1;
                    }
                    while (digit < 0 || (i == 0 && digit == 0));

                    digits[i] = (char)('0' + digit);
                }
            }

            string id = new string(digits);

            return id;
        }

        private async Task AddDynamicGridsForButtons(int saleOrCredit, List<ComputerPaymentModel>? payments = null)
        {
            var paymentIds = GlobalInfo.ComputerPayments.Select(b => b.PaymentId).ToList();

            if (payments != null)
            {
                var _paymentIds = payments.Select(x => x.PaymentId).ToHashSet();

                localPayments.AddRange(GlobalInfo.ActivePayments.Where(p => _paymentIds.Contains(p.Id)));
            }
            else
            {
                localPayments.AddRange(GlobalInfo.ActivePayments.Where(x => paymentIds.Contains(x.Id)));
            }

            // Add "Cash" if saleOrCredit is 2
            if (saleOrCredit == 2)
            {
                // Check if Cash already exists before adding
                if (!localPayments.Any(x => x.Id == 0))
                {
                    localPayments.Add(new PaymentModel { Id = 0, Name = "Cash", IsRevenue = true });
                }

                // If gift card is available, prefill a new gift card number
                if (localPayments.Any(x => x.Id == 7))
                {
                    this.tbInput.Text = PaymentWindow.Generate13DigitId();
                }
            }
            else
            {
                // Remove "Cash" if it exists
                if (localPayments.Any(x => x.Id == 0))
                {
                    var cashPayment = localPayments.FirstOrDefault(x => x.Id == 0);
                    localPayments.Remove(cashPayment);
                }

                // Remove "Gift Card" if it exists
                if (localPayments.Any(x => x.Id == 7))
                {
                    var giftCard = localPayments.FirstOrDefault(x => x.Id == 7);
                    localPayments.Remove(giftCard);
                }
            }

            // Dynamically create rows and columns in the Grid for buttons
            for (int i = 0; i < localPayments.Count(); i += 2)
            {
                // Create a new grid for each pair of buttons
                Grid pairGrid = new Grid();

                // Create rows and columns for button placement
                pairGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                pairGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                pairGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                pairGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                pairGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
                pairGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // Create and add the first button
                Button button = new Button
                {
                    CommandParameter = localPayments[i].Id,
                    Content = localPayments[i].Name.Replace(":", "").Trim(),
                    Width = Double.NaN,
                    Height = 80,
                    FontSize = GlobalInfo.CompanyInfo?.Computer?.DataGridSize > 6 ? GlobalInfo.CompanyInfo?.Computer?.DataGridSize ?? 12 : 12,
                    Style = FindResource("MaterialDesignRaisedButton") as Style
                };
                if (localPayments[i].IsCredit)
                {
                    button.Background = Brushes.Red;
                }
                // Subscribe to the button's Click event
                button.Click += btnPayment_Click;

                // Set the Grid row and column for the first button
                Grid.SetRow(button, 0);
                Grid.SetColumn(button, 0);
                pairGrid.Children.Add(button);

                // Create and add the second button, if it exists
                Button? secondButton = null;
                if (localPayments.Count > i + 1)
                {
                    secondButton = new Button
                    {
                        CommandParameter = localPayments[i + 1].Id,
                        Content = localPayments[i + 1].Name.Replace(":", "").Trim(),
                        Width = Double.NaN,
                        Height = 80,
                        FontSize = GlobalInfo.CompanyInfo?.Computer?.DataGridSize > 6 ? GlobalInfo.CompanyInfo?.Computer?.DataGridSize ?? 12 : 12,
                        Style = FindResource("MaterialDesignRaisedButton") as Style
                    };

                    // Subscribe to the button's Click event
                    secondButton.Click += btnPayment_Click;
                }

                // Set the Grid row and column for the second button
                if (secondButton != null)
                {
                    Grid.SetRow(secondButton, 0);
                    Grid.SetColumn(secondButton, 2);
                    pairGrid.Children.Add(secondButton);
                }

                // Add the pairGrid to the dynamicButtonGrid
                int rowIndex = i / 2;
                Grid.SetRow(pairGrid, rowIndex);
                Grid.SetColumn(pairGrid, 0);
                dynamicButtonGrid.Children.Add(pairGrid);

                // Increase the required height for this row of buttons
                minimumHeight += 98; // Adjust based on row height including margins
            }

            // Set the window's height to ensure all buttons are visible
            this.Height = minimumHeight;
        }

        private void TbInput_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void BtnPayWithGiftCard_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(tbInput.Text))
            {
                this.PaymentResult.GiftCardNo = this.tbInput.Text;
                this.PaymentResult.GiftCardExpirationDate = DateTime.Now.AddYears(3);
                this.tbInput.Text = string.Empty;
                // Closing the dialog and returning the selected PaymentModel
                this.DialogResult = true;
                this.Close();
            }
        }
    }
}
