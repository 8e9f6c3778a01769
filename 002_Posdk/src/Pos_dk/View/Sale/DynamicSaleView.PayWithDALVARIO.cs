#pragma warning disable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using MiroTec.Helper.IpHelper;
using MaterialDesignThemes.Wpf;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Pos_dk.Enums;
using Pos_dk.Services;
using Pos_dk.Services.DALVARIO;
using Pos_dk.View;
using Pos_dk.View.Sale;
using Pos_dk.Fiskaly;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.Fiskaly;
using Pos_dk.Models.VexelPay;
using Pos_dk.Resources.Localization;

namespace Pos_dk.View.Sale
{
	public partial class DynamicSaleView : UserControl, INotifyPropertyChanged, IComponentConnector, IStyleConnector
	{
		private async Task PayWithDALVARIO(object sender = null, RoutedEventArgs e = null)
		{
            // This GUID string is sent as the merchant reference, unless a pending transaction's
            // stored reference replaces it.
            Guid guid = Guid.NewGuid();
            string reference = guid.ToString();
			try
			{
				Dispatcher.Invoke(delegate()
				{
					this.vexelPayDialogBox.Status = "Start transaction...";
					this.vexelPayDialogBox.StackPanelCancelAndProgressBarVisibility = Visibility.Visible;
					this.vexelPayDialogBox.CardAnimationContainer.Visibility = Visibility.Collapsed;
					this.vexelPayDialogBox.CancelButtonVisibility = Visibility.Visible;
					this.vexelPayDialogBox.DialogHost.IsOpen = true;
					this.vexelPayDialogBox.IsBtnClicked = false;
					this.vexelPayDialogBox.TransactionType = ((this.DankortProperty > 0m) ? "SALE" : "REFUND");
				});
				DateTime startTime = DateTime.Now;
				TimeSpan timeout = TimeSpan.FromSeconds(125.0);
				VexelPayTransactionRequestModel vexelPayTransactionRequestModel = new VexelPayTransactionRequestModel();
				DALVARIOPaxTerminalApi dalvaRioPaxTerminalApi = new DALVARIOPaxTerminalApi();
				vexelPayTransactionRequestModel.reference = reference;
				// The amount is sent in minor units: the absolute value is formatted with two
				// decimals and its separators removed, e.g. -12.5 becomes "12.50" and then 1250.
				vexelPayTransactionRequestModel.amountTrans = TryParse.ReturnIntFromText(Math.Abs(this.DankortProperty).ToString("0.00").Replace(",", "").Replace(".", ""));
				vexelPayTransactionRequestModel.transType = ((this.DankortProperty > 0m) ? "SALE" : "REFUND");
				ValueTuple<VexelPayTransactionResponsModel, string> postResult = new ValueTuple<VexelPayTransactionResponsModel, string>(new VexelPayTransactionResponsModel(), string.Empty);
				DALVARIOTerminalLogModel dalvaRioTerminalLogModel = await this._getData.TerminalLogByComputerIdAsync();
				// A new transaction is posted only when there is no log entry, the last status
				// ends in "Done" or "Cancel", or the entry is more than 10 minutes old. Otherwise
				// the pending transaction is resumed, so the terminal is not charged twice.
				if (dalvaRioTerminalLogModel == null || (dalvaRioTerminalLogModel.Status?.EndsWith("Done") ?? false) 
					|| (dalvaRioTerminalLogModel.Status?.EndsWith("Cancel") ?? false) 
					|| dalvaRioTerminalLogModel.Date < DateTime.Now.AddMinutes(-10.0))
				{
					postResult = await this.PostDALVARIOTransaction(vexelPayTransactionRequestModel);
					// A non-empty Item2 is an error text. It is passed to StopSale and logged as a
					// cancel.
					if (!string.IsNullOrWhiteSpace(postResult.Item2))
					{
						this.StopSale(postResult.Item2);
						await this._addData.TerminalLogAsync(new DALVARIOTerminalLogModel
						{
							Reference = reference,
							Amount = 0m,
							Title = "PayWithDALVARIO",
							Description = "StopSale",
							Status = "transaction Cancel"
						});
						return;
					}
				}
				else if (dalvaRioTerminalLogModel != null)
				{
					postResult.Item1.uti = dalvaRioTerminalLogModel.Uti ?? "";
					reference = (dalvaRioTerminalLogModel.Reference ?? "");
				}
				// Without a uti, BlackBox decides. PostNewTransaction posts again; any other
				// result logs a cancel and returns without calling StopSale.
				if (postResult.Item1 == null || string.IsNullOrWhiteSpace(postResult.Item1.uti))
				{
					if (await this.BlackBox(vexelPayTransactionRequestModel) == DynamicSaleView.SupportedXReportAndHistoryResult.PostNewTransaction)
					{
						postResult = await this.PostDALVARIOTransaction(vexelPayTransactionRequestModel);
						if (!string.IsNullOrWhiteSpace(postResult.Item2))
						{
							this.StopSale(postResult.Item2);
							await this._addData.TerminalLogAsync(new DALVARIOTerminalLogModel
							{
								Reference = reference,
								Amount = 0m,
								Title = "PayWithDALVARIO",
								Description = "StopSale",
								Status = "transaction Cancel"
							});
							return;
						}
					}
					else
					{
						await this._addData.TerminalLogAsync(new DALVARIOTerminalLogModel
						{
							Reference = reference,
							Amount = 0m,
							Title = "PayWithDALVARIO",
							Description = "StopSale",
							Status = "transaction Cancel"
						});
						return;
					}
				}
				if (postResult.Item1 == null || string.IsNullOrWhiteSpace(postResult.Item1.uti))
				{
					this.StopSale(string.Empty);
					await this._addData.TerminalLogAsync(new DALVARIOTerminalLogModel
					{
						Reference = reference,
						Amount = 0m,
						Title = "PayWithDALVARIO",
						Description = "StopSale",
						Status = "Empty uti"
					});
				}
				else
				{
					this.vexelPayDialogBox.Uti = postResult.Item1.uti;
					this.vexelPayDialogBox.Amount = this.DankortProperty.ToString("N2");
					Dispatcher.Invoke(delegate()
					{
						if (GlobalInfo.CompanyInfo.EnableCancelButtonInDALVARIOPayement)
						{
							this.vexelPayDialogBox.CancelButtonVisibility = Visibility.Visible;
						}
					});
					// Item2 of the result is a problem flag. Null stops the sale, true sends the
					// request back through BlackBox, and false keeps the polled response.
					ValueTuple<DALVARIOResponseModel, bool?> transactionResult = await this.GetTransaction(postResult.Item1.uti, reference);
					DALVARIOResponseModel transaction = transactionResult.Item1;
					bool? isTransProblem = transactionResult.Item2;
					if (isTransProblem == null)
					{
						this.StopSale(string.Empty);
						await this._addData.TerminalLogAsync(new DALVARIOTerminalLogModel
						{
							Reference = reference,
							Amount = 0m,
							Title = "PayWithDALVARIO",
							Description = "StopSale",
							Status = "transaction Cancel"
						});
						await Task.Delay(2000);
					}
					else
					{
						if (isTransProblem.GetValueOrDefault())
						{
							if (await this.BlackBox(vexelPayTransactionRequestModel) == DynamicSaleView.SupportedXReportAndHistoryResult.PostNewTransaction)
							{
								postResult = await this.PostDALVARIOTransaction(vexelPayTransactionRequestModel);
								if (!string.IsNullOrWhiteSpace(postResult.Item2))
								{
									this.StopSale(postResult.Item2);
									await this._addData.TerminalLogAsync(new DALVARIOTerminalLogModel
									{
										Reference = reference,
										Amount = 0m,
										Title = "PayWithDALVARIO",
										Description = "StopSale",
										Status = "transaction Cancel"
									});
									return;
								}
								transactionResult = await this.GetTransaction(postResult.Item1.uti, reference);
								transaction = transactionResult.Item1;
								isTransProblem = transactionResult.Item2;
							}
							else
							{
								return;
							}
						}
						// A missing response within 125 seconds of the start gets one more
						// BlackBox check and poll.
						if (transaction == null && DateTime.Now - startTime < timeout)
						{
							if (await this.BlackBox(vexelPayTransactionRequestModel) == DynamicSaleView.SupportedXReportAndHistoryResult.PostNewTransaction)
							{
								postResult = await this.PostDALVARIOTransaction(vexelPayTransactionRequestModel);
								if (!string.IsNullOrWhiteSpace(postResult.Item2))
								{
									this.StopSale(postResult.Item2);
									await this._addData.TerminalLogAsync(new DALVARIOTerminalLogModel
									{
										Reference = reference,
										Amount = 0m,
										Title = "PayWithDALVARIO",
										Description = "StopSale",
										Status = "transaction Cancel"
									});
									return;
								}
								transactionResult = await this.GetTransaction(postResult.Item1.uti, reference);
								transaction = transactionResult.Item1;
								isTransProblem = transactionResult.Item2;
							}
							else
							{
								return;
							}
						}
						if (transaction == null)
						{
							this.StopSale(string.Empty);
							await this._addData.TerminalLogAsync(new DALVARIOTerminalLogModel
							{
								Reference = reference,
								Amount = 0m,
								Title = "PayWithDALVARIO",
								Description = "StopSale",
								Status = "Object is null"
							});
						}
						else
						{
							// Item1 means approved and Item2 carries the message for StopSale. An
							// approved payment saves the invoice with the serialized response and
							// request, then logs "Done" with the amount in major units, e.g. 1250
							// gives 12.50.
							ValueTuple<bool, string> approval = await this.IsTransactionApproved(transaction);
							if (approval.Item1)
							{
								await this.SaveInvoice(false, JsonConvert.SerializeObject(transaction), transaction.CardScheme, transaction.Uti, JsonConvert.SerializeObject(vexelPayTransactionRequestModel));
								await this._addData.TerminalLogAsync(new DALVARIOTerminalLogModel
								{
									Reference = transaction.MerchantReference,
									Uti = transaction.Uti,
									Amount = (decimal)vexelPayTransactionRequestModel.amountTrans / 100m,
									Title = "PayWithDALVARIO",
									Description = JsonConvert.SerializeObject(vexelPayTransactionRequestModel),
									Status = "Done"
								});
							}
							else
							{
								// A declined payment is logged with the terminal's own amount
								// before StopSale shows the reason.
								await this._addData.TerminalLogAsync(new DALVARIOTerminalLogModel
								{
									Reference = transaction.MerchantReference,
									Uti = transaction.Uti,
									Amount = (decimal)transaction.AmountTrans / 100m,
									Title = "PayWithDALVARIO",
									Description = "StopSale",
									Status = "Cancel"
								});
								this.StopSale(approval.Item2);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception stops the sale and logs "Exception". The user sees the terminal
				// status from IpScanner, when there is one, followed by the exception message.
				GlobalInfo.WriteLog("PayWithDALVARIO", "DynamicSaleView", ex.Message);
				this.WriteLog(string.Format("{0};{1}", DateTime.Now, JsonConvert.SerializeObject(ex)));
				this.StopSale(string.Empty);
				await this._addData.TerminalLogAsync(new DALVARIOTerminalLogModel
				{
					Reference = reference,
					Amount = 0m,
					Title = "PayWithDALVARIO",
					Description = "StopSale",
					Status = "Exception"
				});
				string terminalStatus = IpScanner.GetTerminalStatus();
				if (!string.IsNullOrEmpty(terminalStatus))
				{
					new MessageBoxCustom(terminalStatus, MessageType.Error, MessageButtons.Ok).ShowDialog();
				}
				new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
			}
		}
	}
}
