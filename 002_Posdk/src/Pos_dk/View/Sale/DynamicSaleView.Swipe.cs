/*
 * Code-behind handlers of the sale view for editing order lines and their modifiers and comments,
 * swipe-to-delete of a line by touch or mouse, clearing the whole order, splitting lines into
 * single units, customer search with a live result list, age-check popups, and multi-item edit
 * selection. The swipe handlers share _swipeBorder, _startPoint, _startX, _horizontalConfirmed and
 * _isSwiping. StartSwipe fills them, MoveSwipe drags the row's TranslateTransform, FinishSwipe
 * either deletes the line or snaps the row back, and CancelSwipe clears the state. Mouse handlers
 * ignore events that come within 500 ms of a touch-down, so the mouse events WPF raises for the
 * same touch don't run the swipe a second time. After lines change, UpdateSummary and
 * SyncLeftQuantitiesWithOrder recompute the totals and the per-tile quantities from SaleItemsList.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Caliburn.Micro;
using Notifications.Wpf;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.View.HelperView;
using Pos_dk.View.HelperView.Restaurant;
using Pos_dk.Repository;

namespace Pos_dk.View.Sale
{
	public partial class DynamicSaleView : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Removes the modifier held in the clicked button's Tag from whichever order line contains
		/// it; removing a comment modifier also empties that line's Kommentar text.
		/// </summary>
		private void RemoveModifier_Click(object sender, RoutedEventArgs e)
		{
			var btn = sender as Button;
			if (btn == null)
				return;
			var mod = btn.Tag as OrderItemModifierCopy;
			if (mod == null)
				return;

			// The button carries only the modifier, so the owning line is found by searching the
			// Modifiers of every line; if no line holds it, nothing changes.
			var line = FindLineByModifier(mod);
			if (line == null)
				return;

			line.Modifiers.Remove(mod);
			if (mod.IsComment)
				line.Kommentar = "";
			line.OnModifiersChanged();
		}

		private SaleLineModel FindLineByModifier(OrderItemModifierCopy modifier)
		{
			// Returns the first line whose Modifiers contains this instance, or null when none
			// does.
			return SaleItemsList.FirstOrDefault(x => x.Modifiers.Contains(modifier));
		}

		/// <summary>
		/// The summary text is set at once and the price update is awaited afterwards; as async
		/// void, callers don't wait for it. Example: lines with quantities 2 and 1 and totals 20.00
		/// and 5.50 give "3 item(s) • Total: 25.50".
		/// </summary>
		private async void UpdateSummary()
		{
			var itemsCount = SaleItemsList.Sum(x => x.Quantity);
			var totalPrice = SaleItemsList.Sum(x => x.Total);

			OrderSummaryText = $"{itemsCount} item(s) • Total: {totalPrice:0.00}";
			// CanSave is raised again so bound controls re-read it after the lines changed.
			OnPropertyChanged(nameof(CanSave));

			await UpdateTotalPrice();
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			MaterialDesignThemes.Wpf.DialogHost.CloseDialogCommand.Execute(null, this);
		}

		/// <summary>
		/// Writes, onto each tile of the current menu level with GroupId of 0 or more, the total
		/// quantity of that item in the order, skipping offer lines. For example, two non-offer
		/// lines with the same ItemId and quantities 2 and 3 show 5 on the tile.
		/// </summary>
		private void SyncLeftQuantitiesWithOrder()
		{
			if (_currentLevel?.Items == null) return;

			foreach (var m in _currentLevel.Items.Where(x => x.GroupId > -1))
			{
				var qty = SaleItemsList
					.Where(x => x.ItemId == m.ItemId && !x.IsOffer)
					.Sum(x => x.Quantity);

				m.DisplayQuantity = qty;
			}
		}

		#region Touch / Mouse Swipe

		/// <summary>
		/// Stores the touch time that the mouse handlers compare against, then starts a swipe at
		/// the touch point measured relative to this view.
		/// </summary>
		private void SwipeContent_TouchDown(object sender, TouchEventArgs e)
		{
			_lastTouchTime = DateTime.Now;

			Border border = sender as Border;
			if (border == null)
				return;

			StartSwipe(border, e.GetTouchPoint(this).Position);
		}

		private void SwipeContent_TouchMove(object sender, TouchEventArgs e)
		{
			if (_swipeBorder == null)
				return;

			MoveSwipe(e.GetTouchPoint(this).Position, e);
		}

		private void SwipeContent_TouchUp(object sender, TouchEventArgs e)
		{
			FinishSwipe();
		}

		/// <summary>
		/// Walks up the visual tree from the event source and returns true if the source or any
		/// ancestor is a ButtonBase, so presses on buttons inside a row neither start nor end a
		/// swipe.
		/// </summary>
		private bool IsFromButton(object originalSource)
		{
			DependencyObject d = originalSource as DependencyObject;

			while (d != null)
			{
				if (d is System.Windows.Controls.Primitives.ButtonBase)
					return true;

				d = VisualTreeHelper.GetParent(d);
			}

			return false;
		}

		private void SwipeContent_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (IsFromButton(e.OriginalSource)) return;

			// A mouse-down within 500 ms of the last touch-down is treated as part of that touch
			// and ignored.
			if ((DateTime.Now - _lastTouchTime).TotalMilliseconds < 500)
				return;

			Border border = sender as Border;
			if (border == null)
				return;

			StartSwipe(border, e.GetPosition(this));
			// Capturing the mouse keeps move and up events coming to this border even after the
			// pointer leaves it.
			border.CaptureMouse();
		}

		private void SwipeContent_MouseMove(object sender, MouseEventArgs e)
		{
			if (IsFromButton(e.OriginalSource)) return;

			if ((DateTime.Now - _lastTouchTime).TotalMilliseconds < 500)
				return;

			// A move only counts while a swipe is active and the left button is still pressed.
			if (_swipeBorder == null || e.LeftButton != MouseButtonState.Pressed)
				return;

			MoveSwipe(e.GetPosition(this), e);
		}

		private void SwipeContent_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (IsFromButton(e.OriginalSource)) return;

			if ((DateTime.Now - _lastTouchTime).TotalMilliseconds < 500)
				return;

			// The swipe is finished before capture is released, so FinishSwipe still sees the
			// border that started it.
			FinishSwipe();

			Border border = sender as Border;
			if (border != null)
				border.ReleaseMouseCapture();
		}

		/// <summary>
		/// _startX keeps the row's current offset, so a row that is already shifted continues from
		/// where it is; clearing _horizontalConfirmed means the direction is not yet decided.
		/// </summary>
		private void StartSwipe(Border border, Point point)
		{
			_swipeBorder = border;
			_startPoint = point;
			_horizontalConfirmed = false;
			_isSwiping = true;

			var transform = EnsureSwipeTransform(border);
			_startX = transform.X;
		}

		private void MoveSwipe(Point currentPoint, RoutedEventArgs e)
		{
			if (!_isSwiping || _swipeBorder == null)
				return;

			double dx = currentPoint.X - _startPoint.X;
			double dy = currentPoint.Y - _startPoint.Y;

			// Nothing moves until the horizontal distance reaches SwipeTrigger. At that point, if
			// vertical travel is larger, the gesture is dropped and the event is left unhandled.
			if (!_horizontalConfirmed)
			{
				if (Math.Abs(dx) < SwipeTrigger)
					return;

				if (Math.Abs(dy) > Math.Abs(dx))
				{
					CancelSwipe();
					return;
				}

				_horizontalConfirmed = true;
			}

			// The offset is clamped between -130 and 0, so rows slide only to the left. Example:
			// _startX 0 and dx -200 gives -130, and dx +40 gives 0.
			double newX = _startX + dx;

			if (newX > 0) newX = 0;
			if (newX < -130) newX = -130;

			var transform = EnsureSwipeTransform(_swipeBorder);
			transform.X = newX;

			// The event is marked handled only once the swipe is confirmed as horizontal.
			e.Handled = true;
		}

		/// <summary>
		/// On release, an offset at or below SwipeDeleteThreshold deletes the line stored in the
		/// row's Tag; any other offset snaps the row back to 0. The shared swipe state is cleared
		/// on every path.
		/// </summary>
		private void FinishSwipe()
		{
			if (_swipeBorder == null)
			{
				CancelSwipe();
				return;
			}

			Border border = _swipeBorder;
			var transform = EnsureSwipeTransform(border);

			if (transform.X <= SwipeDeleteThreshold)
			{
				var line = border.Tag as SaleLineModel;
				CancelSwipe();

				if (line == null)
					return;
                // While isBtnSaleClicked is set, the row snaps back instead of being deleted.
                if (isBtnSaleClicked)
                {
                    transform.X = 0;
                    return;
                }
                // After the delete, the summary and the tile quantities are recomputed from the
                // remaining lines.
                DeleteLine(line.Id);
				UpdateSummary();
				SyncLeftQuantitiesWithOrder();
			}
			else
			{
				transform.X = 0;
				CancelSwipe();
			}
		}

		private void CancelSwipe()
		{
			_swipeBorder = null;
			_isSwiping = false;
			_horizontalConfirmed = false;
		}

		/// <summary>
		/// Returns the border's TranslateTransform when it can be changed. A frozen transform can't
		/// be modified, so it is replaced by a new one with the same X; any other RenderTransform
		/// is replaced by a new transform at 0.
		/// </summary>
		private TranslateTransform EnsureSwipeTransform(Border border)
		{
			TranslateTransform t = border.RenderTransform as TranslateTransform;

			if (t != null && !t.IsFrozen)
				return t;

			double oldX = 0;
			TranslateTransform oldT = border.RenderTransform as TranslateTransform;

			if (oldT != null)
				oldX = oldT.X;

			TranslateTransform newT = new TranslateTransform(oldX, 0);
			border.RenderTransform = newT;

			return newT;
		}

		#endregion

		private void OrderItemsListBox_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
		{
			// Handling the boundary feedback keeps the window from being pushed when a touch pan
			// reaches the end of the list.
			e.Handled = true;
		}

		/// <summary>
		/// Does nothing while isBtnSaleClicked is set. Otherwise it clears the order, recomputes
		/// the total, clears the serial LED display when that display is in use, reloads the
		/// current table, resets the input box, then signs out or opens the table view according to
		/// the computer settings. Errors are only logged.
		/// </summary>
		private async void Btn_DeleteAllItems_Click(object sender, RoutedEventArgs e)
		{
            if (isBtnSaleClicked)
                return;
            try
			{
               await DeleteEveryThing("");
                await UpdateTotalPrice();

                // The serial display is cleared only when the customer display is off and the
                // configured port name begins with "COM".
                if (!GlobalInfo.CompanyInfo.ShowCustomerDisplay && GlobalInfo.CompanyInfo.SerialPortOfLED.StartsWith("COM"))
				{
					serialPortComunication.ClearDisplay();
				}
				if (!string.IsNullOrWhiteSpace(this.TableNo))
				{
					await this.TableClick(this.TableNo, false);
				}
				tbInput.Text = "";
				tbInput.Focus();
				// Signing out takes precedence; the table view opens only when signing out after
				// each sale is off.
				if (GlobalInfo.CompanyInfo.Computer.IsSignOutAfterEachSale)
				{
					Switcher.SigOut();
				}
				else if (GlobalInfo.CompanyInfo.Computer.IsOpenTableViewWhenClosingTable)
				{
					await this.OpenTablesBtnClickFunction();
				}

			}
			catch (Exception ex)
			{
				GlobalInfo.WriteLog("Btn_DeleteAllItems_Click", "DynamicSaleView", ex.Message);
			}
		}

		/// <summary>
		/// The button carries the modifier in Tag and its order line in CommandParameter; the click
		/// adds one to the modifier quantity and reprices.
		/// </summary>
		private async void IncreaseModifierQty_Click(object sender, RoutedEventArgs e)
		{
			var btn = sender as Button;
			if (btn == null)
				return;

			var mod = btn.Tag as OrderItemModifierCopy;
			var line = btn.CommandParameter as SaleLineModel;

			if (mod == null || line == null)
				return;

			mod.Quantity += 1;
			line.OnModifiersChanged();
			await UpdateTotalPrice();
		}

		private async void DecreaseModifierQty_Click(object sender, RoutedEventArgs e)
		{
			var btn = sender as Button;
			if (btn == null)
				return;

			var mod = btn.Tag as OrderItemModifierCopy;
			var line = btn.CommandParameter as SaleLineModel;

			if (mod == null || line == null)
				return;

			// A modifier never goes below 1 here; at 1 the click does nothing.
			if (mod.Quantity > 1)
			{
				mod.Quantity -= 1;
				line.OnModifiersChanged();
				await UpdateTotalPrice();
			}
		}


		/// <summary>
		/// Makes the touch header scroll either vertically or horizontally, as the computer setting
		/// says, by disabling the scrollbar for the other direction.
		/// </summary>
		private void ApplyTouchHeaderSwipeMode()
		{
			if (GlobalInfo.CompanyInfo.Computer.IsVerticalSwiping)
			{
				TouchHeaderScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
				TouchHeaderScroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
			}
			else
			{
				TouchHeaderScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
				TouchHeaderScroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
			}
		}


		private void Comment_Click(object sender, RoutedEventArgs e)
		{
			var btn = sender as Button;
			var saleLineModel = btn.DataContext as SaleLineModel;

			// 1️⃣ set who is being edited
			SelectedOrderItem = saleLineModel;

			// 2️⃣ load existing comment (if any)
			var comment = saleLineModel.Comment ?? "";
			// Leading '+', '-' and spaces are stripped from the stored comment before it is shown
			// for editing.
			comment = comment.TrimStart('+', '-', ' ');

			// 3️⃣ show comment panel
			gridItemComment.Visibility = Visibility.Visible;

			// 4️⃣ focus AFTER UI & keyboard
			Dispatcher.BeginInvoke(new System.Action(() =>
			{
				// A trailing space is added and the caret is put at the end with nothing selected,
				// so typing continues after the existing text.
				tbItemComment.Text = comment+ " ";
                tbItemComment.Focus();
				Keyboard.Focus(tbItemComment);
				tbItemComment.CaretIndex = tbItemComment.Text.Length;
                tbItemComment.SelectionLength = 0;

                // The on-screen keyboard is shown only when the main window is a Master.
                if (Application.Current.MainWindow is Master win)
                {
                    win.ShowKeyboard();
                }
            }), DispatcherPriority.Input);
        }

		/// <summary>
		/// Asks every process named TabTip to close its main window and kills any that hasn't
		/// exited within one second.
		/// </summary>
		private void CloseTouchKeyboard()
		{
			foreach (var p in Process.GetProcessesByName("TabTip"))
			{
				p.CloseMainWindow();
				if (!p.WaitForExit(1000))
					p.Kill();
			}
		}

		/// <summary>
		/// Recalculates the total whenever a line's include checkbox changes; it ignores senders
		/// that are not checkboxes and checkboxes not bound to a line.
		/// </summary>
		private async void IsItemIncluded_CheckChanged(object sender, RoutedEventArgs e)
		{
			var cb = sender as CheckBox;
			if (cb == null) return;

			var item = cb.DataContext as SaleLineModel;
			if (item == null) return;

			await UpdateTotalPrice();
		}

		/// <summary>
		/// Replaces SaleItemsList with one line per unit. A line of quantity n becomes n clones of
		/// quantity 1, each repriced from PriceAsIs, and every line is then marked included. Each
		/// line's Id is its source Id plus a counter running over the whole list, so lines with Id
		/// 10 (quantity 1) and Id 20 (quantity 2) become 11, 22 and 23. Lines of quantity 1 are
		/// reused and their Id is changed in place.
		/// </summary>
		public void ExpandSaleItemsQuantity()
		{
			List<SaleLineModel> lstModel = new List<SaleLineModel>();
			SaleLineModel sm = new SaleLineModel();
			int itemCounter = 0;
			foreach (var item in SaleItemsList)
			{
				if (item.Quantity == 1)
				{
					itemCounter++;
					item.Id = (item.Id + itemCounter);
					lstModel.Add(item);
					continue;
				}

				for (int i = 0; i < item.Quantity; i++)
				{
					itemCounter++;
					sm = item.Clone();
					// Each unit takes its share of the modifier quantities, divided by the source
					// line's quantity.
					sm.Modifiers.Update(x => x.Quantity = x.Quantity / item.Quantity);
					sm.Quantity = 1;
					sm = SetItemPrice(sm, sm.PriceAsIs);
					sm.Id = (item.Id + itemCounter);

					sm.OnModifiersChanged();
					lstModel.Add(sm);
				}
			}

			SaleItemsList = new ObservableCollection<SaleLineModel>(lstModel);
			SaleItemsList.Update(x => x.IsItemIncluded = true);
		}

		/// <summary>
		/// Toggles inclusion for all lines at once, based on the first line: if it is included,
		/// every line is excluded; otherwise every line is included.
		/// </summary>
		private void TbDivideInvoice_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (!SaleItemsList.Any())
				return;

			var allIncluded = SaleItemsList.FirstOrDefault().IsItemIncluded;

			if (allIncluded)
				SaleItemsList.Update(x => x.IsItemIncluded = false);
			else
				SaleItemsList.Update(x => x.IsItemIncluded = true);
		}

		/// <summary>
		/// The setter drives the search. Empty or whitespace text resets Customer to a new one with
		/// the first price level and hides the list. Text containing '|' is a pick from the list:
		/// the part before the first '|' is parsed as the customer id and loaded, so "42|Name"
		/// loads customer 42. Any other text starts a search that is not awaited.
		/// </summary>
		public string CustomerSearchText
		{
			get { return customerSearchText; }
			set
			{
				customerSearchText = string.IsNullOrWhiteSpace(value) ? string.Empty : value;//Needed so we can fire this function when triggering the text box text
				if (string.IsNullOrWhiteSpace(value))
				{
					Customer = new CustomerModel();
					Customer.SelectedPriceLevel = PriceLevels.First();
					CustomerSearchlistVisibility = System.Windows.Visibility.Collapsed;
				}
				else if (customerSearchText.Contains("|"))//IF its selected from list
				{
					var customerId = Helper.TryParse.ReturnIntFromText(customerSearchText.Split('|')[0]);
					GetCustomer(customerId.ToString());
				}
				else
				{
					//Search for customers (fast)
					CustomerSearch(value);
				}
				OnPropertyChanged(nameof(CustomerSearchText));
			}
		}

		public string ValueABC
		{
			get { return valueABC; }
			set
			{
				valueABC = value;
				OnPropertyChanged(nameof(ValueABC));
			}
		}

		private int _customerSearchSeq;

		/// <summary>
		/// Each call takes a new sequence number. After the await, the results are dropped if a
		/// later search has started, so only the newest query fills CustomerList. The list is
		/// cleared first, so empty input ends with the list hidden. Exceptions are only logged.
		/// </summary>
		private async Task CustomerSearch(string input)
		{
			int seq = ++_customerSearchSeq;
			try
			{
				CustomerList.Clear();
				if (!string.IsNullOrWhiteSpace(input))
				{
					var result = await _getData.CustomersAsync(input);
					if (seq != _customerSearchSeq)
						return;
					CustomerList = result;
				}

				CustomerSearchlistVisibility = CustomerList.Count > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
			}
			catch (Exception ex)
			{
				GlobalInfo.WriteLog("CustomerSearch", "DynamicSaleView", ex.Message);
			}
		}

		public List<string> CustomerList
		{
			get { return customerList; }
			set
			{
				customerList = value;
				OnPropertyChanged(nameof(CustomerList));
			}
		}

		public string SelectedCustomer
		{
			get { return selectedCustomer; }
			set
			{
				selectedCustomer = value;
				OnPropertyChanged(nameof(SelectedCustomer));
			}
		}

		#region CustomerSearch and function
		public System.Windows.Visibility CustomerSearchlistVisibility
		{
			get { return customerSearchlistVisibility; }
			set
			{
				customerSearchlistVisibility = value;
				OnPropertyChanged(nameof(CustomerSearchlistVisibility));
			}
		}

		private void tbSearch_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Down arrow moves focus from the search box to the first result, unless there are no
			// results or the key came from a list item.
			if (e.Key == Key.Down)
			{
				if (CustomerList.Count <= 0) return;
				if (e.OriginalSource is System.Windows.Controls.ListBoxItem) return;
				ResultListbox.Focus();
				ResultListbox.SelectedIndex = 0;
			};
		}
		private void CustomerResultListbox_KeyDown(object sender, KeyEventArgs e)
		{
			// Return picks the selected entry only when the key came from a list item and a
			// customer is selected; Escape hides the list.
			if (e.Key == Key.Return)
			{
				if (!(e.OriginalSource is System.Windows.Controls.ListBoxItem) || string.IsNullOrWhiteSpace(SelectedCustomer))
					return;
				GetSelectedRow();
			}
			else if (e.Key == Key.Escape)
				CustomerSearchlistVisibility = Visibility.Collapsed;
		}
		private void CustomerResultListbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (string.IsNullOrWhiteSpace(SelectedCustomer))
				return;
			GetSelectedRow();
		}
		#endregion

		/// <summary>
		/// Rebuilds the search text from the first two '|' fields of the selected entry, which the
		/// CustomerSearchText setter treats as a pick and loads. It then refocuses the search box
		/// and hides and empties the list. An entry without '|' throws at cus[1], and that is only
		/// logged.
		/// </summary>
		private void GetSelectedRow()
		{
			try
			{
				char splitChar = '|';
				var cus = SelectedCustomer.Split(splitChar);
				CustomerSearchText = cus[0] + "|" + cus[1];

				tbSearch.Focus();
				tbSearch.SelectAll();
				CustomerSearchlistVisibility = System.Windows.Visibility.Collapsed;
				CustomerList.Clear();
			}
			catch (Exception ex)
			{
				GlobalInfo.WriteLog("GetSelectedRow", "CustomerSearchControl", ex.Message);
			}
		}

		/// <summary>
		/// Shows an age-check notification at most once per minimum age at a time. Age 0 is
		/// ignored, and an age already in _openMinAges is skipped until its 120-second timer fires
		/// or the callback passed to Show runs; either one removes the age from the set.
		/// </summary>
		private void PopupNotification(int groupMiniAge, string color)
		{
			if (groupMiniAge == 0)
				return;

			if (_openMinAges.Contains(groupMiniAge))
				return;

			try
			{
				if (_notificationManager == null)
					_notificationManager = new NotificationManager();

				_openMinAges.Add(groupMiniAge);
				TimeSpan duration = TimeSpan.FromSeconds(120);
				var timer = new DispatcherTimer { Interval = duration };

				timer.Tick += (s, e) =>
				{
					timer.Stop();
					_openMinAges.Remove(groupMiniAge);
				};

				timer.Start();
				_notificationManager.Show(
					new AgeCheckNotification("", groupMiniAge, color),
					"SaleNotificationArea",
					duration,
					() =>
					{
						timer.Stop();
						_openMinAges.Remove(groupMiniAge);
					});

			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// Uses the same once-per-age rule, but adds the popup straight to AgeNotificationHost.
		/// Either clicking the popup or its 120-second timer removes it and frees the age.
		/// </summary>
		private void PopupNotificationNew(int groupMiniAge, string color)
		{
			if (groupMiniAge == 0)
				return;

			if (_openMinAges.Contains(groupMiniAge))
				return;

			_openMinAges.Add(groupMiniAge);

			var popup = new AgeCheckNotification("", groupMiniAge,color)
			{
				Margin = new Thickness(0, 0, 0, 8),
				Cursor = System.Windows.Input.Cursors.Hand
			};

			// auto-close timer
			var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(120) };
			timer.Tick += (s, e) =>
			{
				timer.Stop();
				_openMinAges.Remove(groupMiniAge);
				AgeNotificationHost.Children.Remove(popup);
			};
			popup.MouseLeftButtonUp += (s, e) =>
			{
				timer.Stop();
				_openMinAges.Remove(groupMiniAge);
				AgeNotificationHost.Children.Remove(popup);
			};

			AgeNotificationHost.Children.Add(popup);
			timer.Start();
		}

		#region Multi-edit selection state

		public Visibility MultiEditVisibility
		{
			get { return _multiEditVisibility; }
			set { _multiEditVisibility = value; OnPropertyChanged("MultiEditVisibility"); }
		}

		public Visibility EditSelectedVisibility
		{
			get { return _editSelectedVisibility; }
			set { _editSelectedVisibility = value; OnPropertyChanged("EditSelectedVisibility"); }
		}

		public string EditSelectedText
		{
			// The label always shows how many ids are in _selectedEditItemIds.
			get { return string.Format("Edit selected ({0})", _selectedEditItemIds.Count); }
		}

		private void UpdateEditSelectedUi()
		{
			// The edit-selected button is shown only while at least one item is selected.
			EditSelectedVisibility = _selectedEditItemIds.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
			OnPropertyChanged("EditSelectedText");
		}
		#endregion
		private void EditSelectCheckBox_Click(object sender, RoutedEventArgs e)
		{
			var cb = sender as CheckBox; if (cb == null) return;
			var node = cb.DataContext as MenuNodeVmCopy; if (node == null) return;

			// Checking a tile adds its ItemId to the selection set and unchecking removes it;
			// because it is a set, a duplicate ItemId is held only once.
			if (cb.IsChecked == true) _selectedEditItemIds.Add(node.ItemId);
			else _selectedEditItemIds.Remove(node.ItemId);

			UpdateEditSelectedUi();
		}


		private async void EditSelected_Click(object sender, RoutedEventArgs e)
		{
			// A snapshot list is taken, so changes to the set during the overlay don't affect the
			// ids being edited.
			if (_selectedEditItemIds.Count == 0) return;

			var ids = _selectedEditItemIds.ToList();

			bool saved;
			// One selected item opens the single-item overlay and several open the multi-edit
			// overlay. The selection is cleared only when the overlay reports a save, but the
			// tiles are redrawn either way.
			if (ids.Count == 1)
				saved = await ShowEditItemOverlayAsync("", ids[0]);   // reuse existing single-item overlay
			else
				saved = await ShowMultiEditOverlayAsync(ids);

			if (saved)
			{
				_selectedEditItemIds.Clear();
				foreach (var n in FilteredMenuItems) n.IsSelected = false;
				UpdateEditSelectedUi();
			}
			await DrawTouchLinesRestaurant(touchHeaderId);          // refresh tiles
		}

		// ----- New overlay runner (mirrors ShowEditItemOverlayAsync) -----
		private async Task<bool> ShowMultiEditOverlayAsync(List<int> itemIds)
		{
			// Puts a multi-edit view alone in OverlayHost and waits on _editOverlayTcs. The view's
			// Save calls CloseEditOverlay with true and its Close calls it with false.
			_editOverlayTcs = new TaskCompletionSource<bool>();

			var ctrl = new Pos_dk.View.Item.ItemMultiEditView(itemIds);
			ctrl.SaveClicked += (_, __) => CloseEditOverlay(true);
			ctrl.CloseClicked += (_, __) => CloseEditOverlay(false);

			OverlayHost.Children.Clear();
			OverlayHost.Children.Add(ctrl);
			OverlayHost.Visibility = Visibility.Visible;

			return await _editOverlayTcs.Task;
		}
    }
}
