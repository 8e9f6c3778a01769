/*
 * Runs the sale button flow and saves layout changes for the sale screen. A sale click is guarded
 * by isBtnSaleClicked and validated first. When a cash machine is configured, a
 * CashDroPaymentWindow takes the cash part, and any unpaid remainder is sent on as a card amount.
 * The payment id and terminal id then pick a MobilePay, card terminal or direct SaveInvoice path.
 * The resulting headerId decides whether the cash operation is finalized or cancelled, and a
 * cash-machine record is stored. The other two methods save dragged border positions and visible
 * grid column widths through _updateData when window resizing is enabled.
 */
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.CashDro;
using Pos_dk.View.CashView;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Pos_dk.View.Sale
{
	/// <summary>
	/// Interaction logic for DynamicSaleView.xaml
	/// </summary>
	public partial class DynamicSaleView : UserControl, INotifyPropertyChanged, IComponentConnector, IStyleConnector
	{
		private async void BtnSale_Click(object sender, RoutedEventArgs e)
		{
			// Disabling the button and checking the flag stop a second click from starting another
			// sale while the awaits below are still running.
			this.btnSale.IsEnabled = false;
			if (!this.isBtnSaleClicked)
			{
				this.isBtnSaleClicked = true;
				// The invoice date comes from the database clock, not the local one, and is read
				// before validation.
				this.invoiceDate = await this._getData.DataBaseGetDateTimeNowAsync();
				if (await this.SaleValidation())
				{
					int headerId = 0;
					// These panels stay disabled during payment so the sale cannot be changed;
					// they are enabled again after the try/catch, even when an exception was
					// shown.
					this.ItemListBorder.IsEnabled = false;
					this.TouchItemBorder.IsEnabled = false;
					this.ActionBorder.IsEnabled = false;
					this.NumberBorder.IsEnabled = false;
					// The LED display is written only when there is no customer display and the
					// port name starts with "COM".
					if (!GlobalInfo.CompanyInfo.ShowCustomerDisplay && GlobalInfo.CompanyInfo.SerialPortOfLED.StartsWith("COM"))
					{
						this.serialPortComunication.writeTextToLedDisplay("(Total)", this.AmountNotRounding.ToString(), this.TotalAmount.ToString());
					}
					CashDroPaymentResultModel cashDroResult = null;
					bool cashPaymentFailed = false;
					bool cashPaymentDone = false;
					bool isCompletedPaymentWithCard;
					try
					{
						// The cash machine is used only when a cash amount is entered and a
						// machine id above zero is configured.
						if (this.CashProperty != 0m && GlobalInfo.CompanyInfo?.Computer?.CashDro?.CashMachineId > 0)
						{
							this.DankortProperty = 0m;
							this.RefaundProperty = 0m;
							// The cash part is reset to the full total, formatted by ShowAmount
							// and parsed back to two decimals, with card and refund set to zero,
							// so the machine is first offered the whole amount.
							this.CashProperty = TryParse.Return2DecimalFromText(this.gf.ShowAmount(this.GlobalTotal, true));
							// A window left from an earlier attempt has its operation cancelled
							// and is closed before a new one opens.
							if (this.win != null)
							{
								await this.win.CancelCashPaymentAsync(this.lastOperationId);
								this.win.Close();
							}
							// A positive amount opens Sale mode; a negative amount opens Refund
							// mode with its absolute value.
							if (this.CashProperty > 0m)
							{
								this.win = new CashDroPaymentWindow(this.CashProperty, null, CashDroPaymentWindow.CashDroMode.Sale);
							}
							else
							{
								this.win = new CashDroPaymentWindow(Math.Abs(this.CashProperty), null, CashDroPaymentWindow.CashDroMode.Refund);
							}
							// ShowDialog blocks until the window closes. The operation id is then
							// kept for the later finalize or cancel call and for the stored
							// record.
							this.win.ShowDialog();
							cashDroResult = this.win.PaymentResult;
							this.lastOperationId = this.win.PaymentResult.OperationId;
							cashPaymentDone = cashDroResult.Success;
							if (cashPaymentDone)
							{
								decimal inserted = cashDroResult.Inserted;
								if (inserted == 0m && this.CashProperty > 0m)
								{
									await this.win.CancelCashPaymentAsync(this.lastOperationId);
								}
								// Example: an unrounded amount of 100 with 60 inserted gives cash
								// 60 and card 40, shows 40 in the input and starts the card click.
								// If 120 is inserted, the remainder is negative and no card step
								// runs.
								decimal remainderToCard = this.AmountNotRounding - inserted;
								if (remainderToCard > 0m)
								{
									this.CashProperty = inserted;
									this.DankortProperty = remainderToCard;
									this.tbInput.Text = (this.tbInput.Text = this.gf.ShowAmount(remainderToCard, false));
									this.BtnDankort_Click(null, null);
								}
							}
							else
							{
								// This flag blocks the direct SaveInvoice branch further down.
								cashPaymentFailed = true;
							}
						}
						// The variable first tests for the MobilePay ids and is reassigned with
						// the card ids below.
						isCompletedPaymentWithCard = (this.PaymentId == (int)Common.SupportedPayments.MobilePayDenmark || this.PaymentId == (int)Common.SupportedPayments.MobilePayWeb || this.PaymentId == (int)Common.SupportedPayments.MobilePaySweden);
						// MobilePay runs only when the integration is on and the active payment
						// with this id is marked internal. A missing payment gives null, which
						// does not equal true.
						if (isCompletedPaymentWithCard && this.DankortProperty != 0m && GlobalInfo.CompanyInfo.IsMobilePayIntegrated && (GlobalInfo.ActivePayments.FirstOrDefault((PaymentModel x) => x.Id == this.PaymentId))?.IsInternalPayment == true)
						{
							if (this.PaymentId == (int)Common.SupportedPayments.MobilePayDenmark || this.PaymentId == (int)Common.SupportedPayments.MobilePaySweden)
							{
								await this.PayWithMobilePayQR(this.DankortProperty);
							}
							else
							{
								if (this.PaymentId == (int)Common.SupportedPayments.MobilePayWeb)
								{
									await this.PayWithMobilePayWebRedirect(this.DankortProperty);
								}
							}
						}
						else
						{
							isCompletedPaymentWithCard = (this.PaymentId == (int)Common.SupportedPayments.DankortDenmark || this.PaymentId == (int)Common.SupportedPayments.DankortGermany || this.PaymentId == (int)Common.SupportedPayments.DankortFinland || this.PaymentId == (int)Common.SupportedPayments.DankortSweden || this.PaymentId == (int)Common.SupportedPayments.DankortNetherland || (this.PaymentId == GlobalInfo.PaymentFlatPayId && GlobalInfo.PaymentFlatPayId > 0));
							// The computer must have a terminal id above zero. The company
							// TerminalId then picks the method: 2 CallDankort, 1 Verifone, 4
							// DALVARIO, 5 the gateway loop, 3 Flatpay.
							if (isCompletedPaymentWithCard && this.DankortProperty != 0m && GlobalInfo.CompanyInfo.Computer.TerminalId > 0 && GlobalInfo.ActivePayments.FirstOrDefault((PaymentModel x) => x.Id == this.PaymentId)?.IsInternalPayment == true)
							{
								if (GlobalInfo.CompanyInfo.TerminalId == 2)
								{
									this.CallDankort(GlobalInfo.CompanyInfo.DanType, this.DankortProperty);
								}
								else
								{
									if (GlobalInfo.CompanyInfo.TerminalId == 1)
									{
										this.PayWithVerifoneP400(this.DankortProperty);
									}
									else
									{
										if (GlobalInfo.CompanyInfo.TerminalId == 4)
										{
											await this.PayWithDALVARIO();
											this.Dispatcher.Invoke(delegate
											{
												this.vexelPayDialogBox.DialogHost.IsOpen = false;
												this.vexelPayDialogBox.Status = "";
											});
										}
										else
										{
											if (GlobalInfo.CompanyInfo.TerminalId == 5)
											{
												// This makes up to ten attempts and passes the
												// attempt number 1 to 10. It stops on any
												// non-negative result or on -2, and the cloud flag
												// picks which gateway method is called.
												for (int i = 0; i < 10; i++)
												{
													headerId = (GlobalInfo.VexelPayInfo.IsTerminalCloudBased ? await this.PayWithDALVARIOGatewayCloud(i + 1) : await this.PayWithDALVARIOGateway(i + 1));
													if (headerId >= 0 || headerId == -2)
													{
														break;
													}
												}
												// Any result below 1, including 0 and -2, stops the
												// sale.
												if (headerId < 1)
												{
													this.StopSale("");
												}
												this.Dispatcher.Invoke(delegate
												{
													this.vexelPayDialogBox.DialogHost.IsOpen = false;
													this.vexelPayDialogBox.Status = "";
												});
											}
											else if (GlobalInfo.CompanyInfo.TerminalId == 3)
											{
												await this.PayWithFlatpay(this.DankortProperty);
											}
										}
									}
								}
							}
							else
							{
								// Without a terminal or mobile payment, the invoice is saved
								// directly when the payment is valid and the cash machine did not
								// fail. A sale with lines and a zero total is saved as well.
								if (!cashPaymentFailed && this.IsPaymentValid())
								{
									headerId = await this.SaveInvoice(false, "", "", "", "");
								}
								else
								{
									if (this.TotalAmount == 0m && Enumerable.Any<SaleLineModel>(this.SaleItemsList))
									{
										headerId = await this.SaveInvoice(false, "", "", "", "");
									}
								}
							}
						}
						// Cash is finalized when an invoice was saved and a card part exists. It
						// is cancelled when no invoice id above zero was produced.
						if (headerId > 0 && cashPaymentDone && this.DankortProperty > 0m && this.CashProperty != 0m)
						{
							await this.win.FinalizeCashPaymentAsync();
						}
						else
						{
							if (headerId < 1 && cashPaymentDone && this.CashProperty != 0m)
							{
								await this.win.CancelCashPaymentAsync(this.lastOperationId);
							}
						}
						CompanyModel companyInfo = GlobalInfo.CompanyInfo;
						// The record is written whenever a machine is configured, so headerId can
						// be 0 here and the operation id can come from an earlier sale.
						if (companyInfo != null && (companyInfo.Computer?.CashDro?.CashMachineId > 0))
						{
							SaleHeaderCashMachineModel tm = new SaleHeaderCashMachineModel
							{
								ComputerId = GlobalInfo.ComputerId,
								HeaderId = headerId,
								OperationId = this.lastOperationId,
								Comment = $"Sale with CashDro. Cash: {this.CashProperty}, Card: {this.DankortProperty}, Refund: {this.RefaundProperty}, Amount: {this.TotalAmount}"
							};
							await this._addData.SaleHeaderCashMachineAsync(tm);
						}
						this.BtnSaleEnable();
						// While lines remain, the cash and card icons are shown again and the sale
						// button returns to a single cell in row 4.
						if (Enumerable.Any<SaleLineModel>(this.SaleItemsList))
						{
							this.imageBtnCash.Visibility = (this.imageBtnCard.Visibility = Visibility.Visible);
							Grid.SetRow(this.btnSale, 4);
							Grid.SetRowSpan(this.btnSale, 1);
						}
					}
					catch (Exception ex)
					{
						Exception exception = ex;
						GlobalInfo.WriteLog("BtnSale_Click", "DynamicSaleView", exception.Message);
						new MessageBoxCustom(exception.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
					}
					this.ItemListBorder.IsEnabled = true;
					this.TouchItemBorder.IsEnabled = true;
					this.ActionBorder.IsEnabled = true;
					this.NumberBorder.IsEnabled = true;
					this.tbInput.Focus();
					this.isBtnSaleClicked = false;
					this.btnSale.IsEnabled = false;
					// Clearing the window means the next sale has no old window to cancel.
					this.win = null;
				}
				else
				{
					this.isBtnSaleClicked = false;
					this.btnSale.IsEnabled = true;
				}
			}
		}

		private async void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Ends a drag only when resizing is enabled. The final position goes through Snap and
			// is saved with the border's size under window name "Sale".
			if (GlobalInfo.CompanyInfo?.Computer?.EnableResizeWindow == true)
			{
				Border border = sender as Border;
				if (border != null)
				{
					this.isDragging = false;
					border.ReleaseMouseCapture();
					double finalLeft = this.Snap(Canvas.GetLeft(border));
					double finalTop = this.Snap(Canvas.GetTop(border));
					Canvas.SetLeft(border, finalLeft);
					Canvas.SetTop(border, finalTop);
					DynamicBorderModel updatedBorder = new DynamicBorderModel
					{
						WindowName = "Sale",
						BorderName = border.Name,
						Height = border.Height,
						Width = border.Width,
						X = finalLeft,
						Y = finalTop
					};
					await this._updateData.DynamicBorderAsync(updatedBorder);
				}
			}
		}

		private async void SaveDataGridColumns()
		{
			if (GlobalInfo.CompanyInfo?.Computer?.EnableResizeWindow == true)
			{
				// Only visible columns that have a header are saved.
				List<IdentifiableDataGridColumn> dataGridColumns = Enumerable.ToList<IdentifiableDataGridColumn>(Enumerable.Where<IdentifiableDataGridColumn>(Enumerable.OfType<IdentifiableDataGridColumn>(this.listViewItems.Columns), (IdentifiableDataGridColumn x) => (x.Header != null) && x.Visibility == Visibility.Visible));
				foreach (IdentifiableDataGridColumn dataGridColumn in dataGridColumns)
				{
					// Each column is stored as a border: its key becomes the name, its actual
					// width the Width, its display index the X, and Height and Y are zero.
					DynamicBorderModel dataGridColumnsDefault = new DynamicBorderModel
					{
						WindowName = "dataGridColumns",
						BorderName = dataGridColumn.ColumnKey,
						Height = 0.0,
						Width = dataGridColumn.ActualWidth,
						X = (double)dataGridColumn.DisplayIndex,
						Y = 0.0
					};
					// Columns are saved one at a time, each awaited before the next.
					await this._updateData.DynamicBorderAsync(dataGridColumnsDefault);
				}
			}
		}
	}
}
