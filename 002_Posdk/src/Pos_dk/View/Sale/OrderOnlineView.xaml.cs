/*
 * Shows pending online orders as cards and, when the kitchen display is enabled on this computer,
 * refreshes them from the database every five seconds. Each timer tick runs GetOrders, which
 * brings the Orders collection in line with the database. It removes vanished orders, adds new
 * ones with a sound, and replaces item lists and in-progress flags. UpdateUI then recomputes each
 * card's age and colour. The complete and delete buttons mark an order's lines completed, remove
 * the card and can send the WooCommerce status. After a completion the order is also emailed or
 * printed. The toggle sets stock status for all WooCommerce items and mirrors it in web service
 * row 17, which also seeds IsChecked at startup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Pos_dk.DBModels;
using System.Collections.ObjectModel;
using System.Text.Json;
using MaterialDesignThemes.Wpf;
using System.Data.SqlClient;
using Pos_dk.Helper;
using Pos_dk.Enums;
using Pos_dk.Services.WordPress_3_0;
using Pos_dk.Services.Print;
using Pos_dk.Models;
using Pos_dk.Repository;
using Pos_dk.Services.Email;

namespace Pos_dk.View.Sale
{
	/// <summary>
	/// Interaction logic for OrderOnlineView.xaml
	/// </summary>
	public partial class OrderOnlineView : UserControl, INotifyPropertyChanged
	{
		private readonly AddData _addData;
		private readonly GetData _getData;
		private readonly UpdateData _updateData;
		private readonly DeleteData _deleteData;
		private readonly WooCommerceApiOrder wooCommerceApiOrder;
		private readonly PrintServices _printServices;
		private readonly EmailService _emailService;

		// Play sound
		private System.Windows.Media.MediaPlayer mediaPlayer;
		/// <summary>
		/// Relative path, so File.Exists resolves it against the process's current directory; a
		/// missing file just means no sound.
		/// </summary>
		private const string getOrderAudioFilePath = "Common/Audio/getOrder.wav";

		private DispatcherTimer timer;
		/// <summary>
		/// True while a refresh is running; a tick that arrives while the previous refresh is still
		/// awaiting returns early instead of changing Orders concurrently.
		/// </summary>
		private bool _isRefreshing;

		/// <summary>
		/// Backing field for IsChecked; true mirrors the value "1" stored in web service row 17.
		/// </summary>
		private bool _isChecked;

		public OrderOnlineView()
		{
			InitializeComponent();
			_addData = new AddData();
			_getData = new GetData();
			_updateData = new UpdateData();
			_deleteData = new DeleteData();
			_printServices = new PrintServices();
			wooCommerceApiOrder = new WooCommerceApiOrder();
			// Not awaited (async void), so IsChecked is filled in later when the query returns,
			// and the binding picks it up through PropertyChanged.
			UpdateIsCheckedStatus();
			Orders = new ObservableCollection<OnlineOrderModel>();

			// Set the DataContext for binding
			DataContext = this;

			// Play sound
			mediaPlayer = new System.Windows.Media.MediaPlayer();
			_emailService = new();

			// Start updates if KitchenDisplay is active
			if (GlobalInfo.CompanyInfo.Computer.IsKitchenDisplayActive)
			{
				// Timer for periodic updates
				timer = new System.Windows.Threading.DispatcherTimer();
				// The timer is created only on kitchen display computers; elsewhere it stays null,
				// no refresh runs, and StopTimer does nothing.
				timer.Tick += Timer_Tick;
				timer.Interval = TimeSpan.FromSeconds(5);
				timer.Start();
			}
		}

		public void StopTimer()
		{
			timer?.Stop();
		}

		private async void UpdateIsCheckedStatus()
		{
			// Initialize IsChecked based on the database value
			List<WebServiceDBModel> webServiceList = await _getData.WordPress_WebServiceAsync();
			// Reset first, so a null list, a missing row 17 or any value other than "1" leaves the
			// toggle off.
			IsChecked = false;
			string OrderDisplayStockStatus = webServiceList?.FirstOrDefault(x => x.Id == 17)?.Link; // WP Service - ID 17 (OrderDisplayStockStatus)
			if (OrderDisplayStockStatus == "1")
			{
				IsChecked = true;
			}
		}

		/// <summary>
		/// Dispatcher.Invoke returns once the async lambda reaches its first await, so the next
		/// tick can arrive mid-refresh; the _isRefreshing flag makes that tick skip rather than
		/// overlap.
		/// </summary>
		private void Timer_Tick(object? sender, EventArgs e)
		{
			// Call an asynchronous function to update the UI
			System.Windows.Application.Current.Dispatcher.Invoke(async () =>
			{
				if (_isRefreshing)
				{
					return;
				}
				_isRefreshing = true;
				try
				{
					await UpdateUI();
				}
				finally
				{
					_isRefreshing = false;
				}
			});
		}

		/// <summary>
		/// Reconciles Orders first, then restamps every card's age and colour, so cards kept from
		/// earlier ticks keep aging even when nothing else changed.
		/// </summary>
		private async Task UpdateUI()
		{
			var converter = new System.Windows.Media.BrushConverter();

			await GetOrders();

			foreach (var order in Orders)
			{
				// Loop through orders and update time difference and color

				DateTime createdTime = order.CreatedDate;
				TimeSpan timeDifference = DateTime.Now - createdTime;
				// Whole hours are truncated and minutes are the 0–59 component, e.g. an order
				// created 26 h 5 min 40 s ago shows "26:05"; hours can exceed 24.
				order.TimeDifference = $"{(int)timeDifference.TotalHours:D2}:{timeDifference.Minutes:D2}";
				// The card colour comes from the first line only. OrderItems is never empty here,
				// because orders are added and item lists replaced only when at least one line was
				// returned.
				string themeColorHex = order.OrderItems.FirstOrDefault().Color;
				// Check if the color is "Theme" and assign the default color
				if (themeColorHex == "Theme")
				{
					// Default theme color
					themeColorHex = "#FF696876";
				}
				order.CardColor = (Brush)converter.ConvertFromString(themeColorHex);
			}
		}

		/// <summary>
		/// Three passes over the header list: add orders not yet shown, re-read lines for every
		/// shown order, then copy the in-progress flag. The removal loop before them treats the
		/// database list as authoritative.
		/// </summary>
		private async Task GetOrders()
		{
			string tempComment = "";
			string tempPComment = "";
			string tempMComment = "";
			string wpOrderComment = "";
			string startDateText = "";

			// Anything missing from this list is dropped from the display below, so a failed or
			// empty query clears the cards.
			List<OrderHeaderModel> dbOrders = await _getData.OnlineOrderHeaderAsync();
			var isSoundApplayed = false;

			// Create a set of IDs for loaded orders
			var loadedOrderIds = new HashSet<int>(dbOrders.Select(o => o.Id));

			// Remove orders from the collection that are no longer loaded
			for (int i = Orders.Count - 1; i >= 0; i--)
			{
				if (!loadedOrderIds.Contains(Orders[i].Id))
				{
					Orders.RemoveAt(i);
				}
			}

			// Add new orders to the collection (if they are not already in the collection)
			foreach (OrderHeaderModel dbOrder in dbOrders.Where(x => !Orders.Select(o => o.Id).Contains(x.Id)))
			{
				// Get order lines for the order
				List<OrderLineModel> orderLines = await _getData.KitchenDisplayOrderLinesAsync(dbOrder.Id);
				// An order with no kitchen lines is not added; it is checked again on every tick
				// until lines appear.
				if (orderLines.Count != 0)
				{
					// Create an ObservableCollection for order items
					var orderItems = new ObservableCollection<OrderItemModel>();

					// Loop through order items and update properties
					foreach (OrderLineModel orderLine in orderLines)
					{
						// Comments are wrapped as a leading space plus parentheses, e.g. "no
						// onion" becomes " (no onion)"; blank or whitespace gives "".
						tempComment = string.IsNullOrWhiteSpace(orderLine.Comment)
						? ""
						: $" ({orderLine.Comment})";

						tempPComment = string.IsNullOrWhiteSpace(orderLine.ItemCommentPlus)
						? ""
						: $" ({orderLine.ItemCommentPlus})";

						tempMComment = string.IsNullOrWhiteSpace(orderLine.ItemCommentMinus)
						? ""
						: $" ({orderLine.ItemCommentMinus})";

						// ItemName reads like "2 x Burger"; the description is blanked when it
						// merely repeats the item name.
						orderItems.Add(new OrderItemModel()
						{
							LineId = orderLine.Id,
							ItemName = $"{orderLine.Quantity} x {orderLine.ItemName}",
							ItemComment = tempComment,
							ItemCommentPlus = tempPComment,
							ItemCommentMinus = tempMComment,
							ItemDescription = orderLine.ItemName != orderLine.ItemDescription ? orderLine.ItemDescription : "",
							Color = orderLine.Color
						});
					}

					// Comment is pipe-delimited: field 2 is shown as the order comment, field 0 is
					// parsed into WordPressOrderId. E.g. "1234|x|Extra napkins" gives "Extra
					// napkins" and 1234. A comment with no pipe yields "" for both.
					wpOrderComment = (dbOrder.Comment ?? "").Split('|').Count() > 2 ? (dbOrder.Comment ?? "").Split('|')[2] : "";
					startDateText = (dbOrder.Comment ?? "").Split('|').Count() > 1 ? (dbOrder.Comment ?? "").Split('|')[0] : "";

					string orderTitle = "";
					// Title precedence: customer name, then field 0 of the comment, then the
					// header id; the last two are passed through TryParse.GetLast with 2.
					if (!string.IsNullOrWhiteSpace(dbOrder.CustomerName))
					{
						orderTitle = dbOrder.CustomerName;
					}
					else if (!string.IsNullOrWhiteSpace(dbOrder.Comment))
					{
						orderTitle = TryParse.GetLast(dbOrder.Comment.Split('|')[0] ?? "", 2);
					}
					else
					{
						orderTitle = TryParse.GetLast(dbOrder.Id.ToString(), 2);
					}

                    Orders.Add(new OnlineOrderModel()
					{
						Id = dbOrder.Id,
						Title = orderTitle,
						CreatedDate = dbOrder.CreatedDate,
						Comment = wpOrderComment,
						OrderItems = orderItems,
						WordPressOrderId = TryParse.ReturnIntFromText(startDateText),
						InProgress = dbOrder.IsOrderInProgress ? Visibility.Visible : Visibility.Collapsed,
					});
					// The sound plays at most once per refresh. Awaiting it holds back adding
					// further new orders until playback ends or fails.
					if (!isSoundApplayed)
					{
						await PlaySoundAsync();
						isSoundApplayed = true;
					}
				}
			}

			// Check and update existing orders in the Orders collection
			foreach (OrderHeaderModel dbOrder in dbOrders.Where(x => Orders.Select(o => o.Id).Contains(x.Id)))
			{
				// Get updated order lines for the existing order
				List<OrderLineModel> updatedOrderLines = await _getData.KitchenDisplayOrderLinesAsync(dbOrder.Id);
				if (updatedOrderLines.Count != 0)
				{
					// Create an ObservableCollection for updated order items
					var updatedOrderItems = new ObservableCollection<OrderItemModel>();

					// Loop through updated order items and update properties
					foreach (var orderLine in updatedOrderLines)
					{

						tempComment = string.IsNullOrWhiteSpace(orderLine.Comment)
						? ""
						: $" ({orderLine.Comment})";

						tempPComment = string.IsNullOrWhiteSpace(orderLine.ItemCommentPlus)
						? ""
						: $" ({orderLine.ItemCommentPlus})";

						tempMComment = string.IsNullOrWhiteSpace(orderLine.ItemCommentMinus)
						? ""
						: $" ({orderLine.ItemCommentMinus})";

						updatedOrderItems.Add(new OrderItemModel()
						{
							LineId = orderLine.Id,
							ItemName = $"{orderLine.Quantity} x {orderLine.ItemName}",
							ItemComment = tempComment,
							ItemCommentPlus = tempPComment,
							ItemCommentMinus = tempMComment,
							ItemDescription = orderLine.ItemName != orderLine.ItemDescription ? orderLine.ItemDescription : "",
							Color = orderLine.Color
						});
					}

					// Update existing order with updated data
					Orders.Where(x => x.Id == dbOrder.Id).Update(x =>
					{
						x.OrderItems = updatedOrderItems;
					});
				}
			}

			// The database flag overwrites the card every tick, so in-progress changes stored in
			// the header appear here within one interval.
			foreach (OrderHeaderModel dbOrder in dbOrders.Where(x => Orders.Select(o => o.Id).Contains(x.Id)))
			{

				Orders.Where(x => x.Id == dbOrder.Id).Update(x =>
				{
					x.InProgress = dbOrder.IsOrderInProgress ? Visibility.Visible : Visibility.Collapsed;
				});
			}

			// Publishes the remaining count so the order badge elsewhere stays in step with the
			// collection.
			Messenger.Send(new IconModel
			{
				Count = Orders.Count,
				IsVisible = Orders.Count > 0 ? Visibility.Visible : Visibility.Collapsed,
			});
		}

		/// <summary>
		/// Returns a task that finishes true when playback ends, or false when the file is missing,
		/// MediaFailed fires or an exception is caught. The player is shared, so each call's
		/// handlers remove themselves.
		/// </summary>
		private Task PlaySoundAsync()
		{
			// Declared null first so each lambda can reference both handlers and unsubscribe them;
			// otherwise handlers would pile up on the shared player with every call.
			EventHandler? mediaEndedHandler = null;
			EventHandler<System.Windows.Media.ExceptionEventArgs>? mediaFailedHandler = null;
			TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

			try
			{
				// Play sound
				if (!File.Exists(getOrderAudioFilePath))
				{
					tcs.SetResult(false);
					return tcs.Task;
				}

				mediaPlayer.Open(new Uri(getOrderAudioFilePath, UriKind.RelativeOrAbsolute));

				// Set up event handler for MediaEnded event
				mediaEndedHandler = (s, args) =>
				{
					// Stop resets the shared player's position before the task completes.
					mediaPlayer.Stop();
					mediaPlayer.MediaEnded -= mediaEndedHandler;
					mediaPlayer.MediaFailed -= mediaFailedHandler;
					tcs.TrySetResult(true);
				};

				mediaFailedHandler = (s, args) =>
				{
					mediaPlayer.MediaEnded -= mediaEndedHandler;
					mediaPlayer.MediaFailed -= mediaFailedHandler;
					tcs.TrySetResult(false);
				};

				mediaPlayer.MediaEnded += mediaEndedHandler;
				mediaPlayer.MediaFailed += mediaFailedHandler;

				mediaPlayer.Play();
			}
			catch (Exception ex)
			{
				GlobalInfo.WriteLog(nameof(PlaySoundAsync), nameof(OrderOnlineView), ex.Message);
				// Completing the task even on error keeps the awaiting refresh from hanging.
				tcs.TrySetResult(false);
			}

			return tcs.Task;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public bool IsChecked
		{
			get { return _isChecked; }
			set
			{
				// Raises PropertyChanged only on a real change, so repeated refresh writes do not
				// re-trigger the binding.
				if (_isChecked != value)
				{
					_isChecked = value;
					OnPropertyChanged(nameof(IsChecked));
				}
			}
		}

		private ObservableCollection<OnlineOrderModel> _orders;

		/// <summary>
		/// Assigned once in the constructor; refreshes change this same collection in place, so
		/// bindings follow adds and removes.
		/// </summary>
		public ObservableCollection<OnlineOrderModel> Orders
		{
			get { return _orders; }
			set
			{
				if (_orders != value)
				{
					_orders = value;
					OnPropertyChanged(nameof(Orders));
				}
			}
		}

		/// <summary>
		/// Opens a modal window sized like this control, listing the clicked card's title and its
		/// items; it blocks until closed.
		/// </summary>
		private void ViewDetails_Click(object sender, RoutedEventArgs e)
		{
			var button = sender as Button;
			OnlineOrderModel order = button.DataContext as OnlineOrderModel;

			// Create a new window to display order details
			var orderDetailsWindow = new System.Windows.Window
			{
				Title = "Order Details",
				Width = this.Width,
				Height = this.Height,
				FontSize = 20,
				WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
				Content = new Grid
				{
					Children =
					{
						new StackPanel
						{
							Children =
							{
								new TextBlock
								{
								FontSize = 20,
								Text = $"{order.Title}",
								Style = (Style)FindResource("MaterialDesignHeadline1TextBlock"),
								Margin = new Thickness(8, 8, 8, 0),
								},

								new System.Windows.Controls.ListBox
								{
									ItemsSource = order.OrderItems,
									ItemTemplate = CreateListBoxItemTemplate()
								}
							}
						}
					}
				}
			};
			orderDetailsWindow.ShowDialog();
		}

		private DataTemplate CreateListBoxItemTemplate()
		{
			var factory = new FrameworkElementFactory(typeof(TextBlock));
			// Binding "." shows each item object itself, so the text is whatever the
			// OrderItemModel converts to as a string.
			factory.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("."));
			factory.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);

			return new DataTemplate { VisualTree = factory };
		}

		/// <summary>
		/// Order of steps: mark every line completed and send the WooCommerce status. Then, if the
		/// email function is on, email the order PDF, otherwise print a kitchen ticket. Finally
		/// remove the card and update the badge.
		/// </summary>
		private async void CompleteOrder_Click(object sender, RoutedEventArgs e)
		{
			var button = sender as Button;
			if (button?.CommandParameter.ToString() != "")
			{
				// The CommandParameter is expected to be the numeric order id; anything else makes
				// int.Parse throw.
				var orderId = int.Parse(button?.CommandParameter.ToString());

				GlobalInfo.WriteLog(nameof(CompleteOrder_Click), nameof(OrderOnlineView), "orderId:" + orderId.ToString());

				var order = Orders.FirstOrDefault(x => x.Id == orderId);
				GlobalInfo.WriteLog(nameof(CompleteOrder_Click), nameof(OrderOnlineView), $"orderId: {orderId}, Table: {order.Title}");

				foreach (var item in Orders.FirstOrDefault(x => x.Id == orderId).OrderItems)
				{
					GlobalInfo.WriteLog(nameof(CompleteOrder_Click), nameof(OrderOnlineView), $"itemId: {item.LineId}, itemName: {item.ItemName}");
					await _updateData.ImmediateBilagLine_IsOrderCompletedAsync(item.LineId, true);
				}

				int wordPressOrderId = Orders.FirstOrDefault(x => x.Id == orderId).WordPressOrderId;
				// Only the computer whose id equals the WordPress PcId sends the status, and only
				// for orders whose comment gave a positive WordPress id.
				if (wordPressOrderId > 0
					&&
					GlobalInfo.ComputerId == GlobalInfo.WordPressInfo?.PcId)
                {
					await wooCommerceApiOrder.UpdateOrderStatus(wordPressOrderId, "completed");
				}

				List<int> markedObjects = Orders.FirstOrDefault(x => x.Id == orderId).OrderItems.Select(x => x.LineId).ToList();

				// With the email function enabled, an email replaces the kitchen print; the two
				// never both happen in one completion.
				if (GlobalInfo.FunctionsList.Any(x => x.Name == nameof(SupportedFunctionLines.SendEmailWhenOrderIsDone)))
				{
					var orderHeader = await _getData.ImmediateBilagHeaderAsync(orderId);
					if (!string.IsNullOrWhiteSpace(orderHeader.CustomerEmail))
					{

						string pdfOrderPath = await _printServices.CreateSaleInvoicePDF(orderId, SupportedPrint.Order);

						if (!string.IsNullOrWhiteSpace(pdfOrderPath))
						{
							List<string> attachmentsOrders = new();
							attachmentsOrders.Add(pdfOrderPath);

							EmailTextModel email = GlobalInfo.EmailTexts.FirstOrDefault(x => x.Id == (int)SupportedEmailText.CustomerOrderEmail);
							await _emailService.Email_send(orderHeader.CustomerEmail, attachmentsOrders, email.EmailBody, email.EmailSubject + " " + orderId.ToString());
						}

					}
					else
					{
						// Without a customer email nothing is sent or printed, but the order is
						// still removed below.
						new MessageBoxCustom("Email is empty _", MessageType.Confirmation, MessageButtons.Ok).ShowDialog();
					}

				}
				else
				{
					// The kitchen print runs on the thread pool so the UI stays responsive while
					// it runs.
					await Task.Run(async () =>
					{
						await _printServices.Print80Kitchen(orderId, SupportedPrint.Order);
					});
				}

				// After updating the database and UI, remove the order from the collection
				Orders.Remove(Orders.FirstOrDefault(x => x.Id == orderId));

				Messenger.Send(new IconModel
				{
					Count = Orders.Count,
					IsVisible = Orders.Count > 0 ? Visibility.Visible : Visibility.Collapsed,
				});
			}
		}

		private async void DeleteOrder_Click(object sender, RoutedEventArgs e)
		{
			// ShowDialog returns bool?, and only a true answer continues.
			var msgRes = new MessageBoxCustom("Are you sure you want to delete this order?_", MessageType.Confirmation, MessageButtons.YesNo).ShowDialog();

			if ((bool)msgRes)
			{
				var button = sender as Button;
				int orderId = int.Parse(button.CommandParameter.ToString());

				var order = Orders.FirstOrDefault(x => x.Id == orderId);
				GlobalInfo.WriteLog(nameof(DeleteOrder_Click), nameof(OrderOnlineView), $"orderId: {orderId}, Table: {order.Title}");

				int wordPressOrderId = Orders.FirstOrDefault(x => x.Id == orderId).WordPressOrderId;

				foreach (var item in Orders.FirstOrDefault(x => x.Id == orderId).OrderItems)
				{
					GlobalInfo.WriteLog(nameof(DeleteOrder_Click), nameof(OrderOnlineView), $"itemId: {item.LineId}, itemName: {item.ItemName}");
					// A deleted order has its lines marked completed just like a finished one; it
					// differs only in the "cancelled" status and in getting no print or email.
					await _updateData.ImmediateBilagLine_IsOrderCompletedAsync(item.LineId, true);
				}

				Orders.Remove(Orders.FirstOrDefault(x => x.Id == orderId));

				// Update status to cancelled
				if (wordPressOrderId > 0
					&&
					GlobalInfo.ComputerId == GlobalInfo.WordPressInfo?.PcId)
                {
					await wooCommerceApiOrder.UpdateOrderStatus(wordPressOrderId, "cancelled");
				}

				Messenger.Send(new IconModel
				{
					Count = Orders.Count,
					IsVisible = Orders.Count > 0 ? Visibility.Visible : Visibility.Collapsed,
				});
			}
		}

		private void ListBoxItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
		}

		private async void ColorZone_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Clicking a card header toggles in-progress. Setting it writes to the database before
			// the badge shows; clearing hides the badge before the write.
			if (sender is ColorZone colorZone)
			{
				if (colorZone.DataContext is OnlineOrderModel order)
				{
					if (order.InProgress != Visibility.Visible)
					{
						await _updateData.ImmediateBilagHeader_IsOrderInProgressAsync(order.Id, true);
						order.InProgress = Visibility.Visible;
					}
					else
					{
						order.InProgress = Visibility.Collapsed;
						await _updateData.ImmediateBilagHeader_IsOrderInProgressAsync(order.Id, false);
					}
				}
			}
		}

		/// <summary>
		/// Handles the press before the toggle flips itself: e.Handled stops the automatic flip, so
		/// IsChecked changes only after a successful WooCommerce update. With no FTP credentials
		/// the click is swallowed.
		/// </summary>
		private async void tbToggleButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (string.IsNullOrWhiteSpace(GlobalInfo.WordPressInfo?.FtpUsername)
				||
				string.IsNullOrWhiteSpace(GlobalInfo.WordPressInfo?.FtpPassword))
			{
				e.Handled = true;
				return;
			}

			dialogBoxSaveProgressBar.DialogHost.IsOpen = true;

			WooCommerceApiProduct _woocommerceProduct = new WooCommerceApiProduct();

			if (sender is System.Windows.Controls.Primitives.ToggleButton tbToggleButton)
			{
				// Read before any flip: a checked toggle sends "outofstock" to all items, stores
				// "0" and turns IsChecked off; an unchecked one sends "instock", stores "1" and
				// turns it on.
				string StockStatus = tbToggleButton.IsChecked == true ? "outofstock" : "instock";
				string dbStatus = tbToggleButton.IsChecked == true ? "0" : "1"; // WP Service - ID 17 (OrderDisplayStockStatus)
				bool boolStatus = tbToggleButton.IsChecked != true;
				e.Handled = true;
				bool updateResult = await _woocommerceProduct.UpdateStockStatusForAllItems(StockStatus);

				if (updateResult)
				{
					await _updateData.WpWebServiceAsync(17, dbStatus);
					IsChecked = boolStatus;
				}
				else
				{
					// Keep the checked status because WooCommerce update failed
					e.Handled = true;
				}
			}

			// The progress dialog opened above is closed whether or not the update succeeded.
			dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
		}
	}
}
