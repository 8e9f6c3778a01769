/*
 * Holds the state of one online order for WPF data binding and raises PropertyChanged so bound
 * views refresh. Some setters notify only when the new value differs by reference, others notify
 * on every assignment. Comment also notifies for ShowComment, which is computed from it. Id,
 * Title, CreatedDate, WordPressOrderId and every OrderItemModel property notify nothing, so
 * changes to them after binding are not pushed to the view.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Collections.ObjectModel;

namespace Pos_dk.View.Sale
{
    public class OnlineOrderModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Uses the null-conditional invoke so that raising the event is a no-op while nothing has
        /// subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public int Id { get; set; }
        public string Title { get; set; }

        private ObservableCollection<OrderItemModel> _orderItems;

        public ObservableCollection<OrderItemModel> OrderItems // Lines
        {
            get => _orderItems;
            set
            {
                // This is a reference comparison, so assigning the same collection does not
                // notify. Adding or removing items raises the collection's own events instead.
                if (_orderItems != value)
                {
                    _orderItems = value;
                    OnPropertyChanged(nameof(OrderItems)); // Notify that the value has changed
                }
            }
        }

        public string TimeDifference
        {
            get => timeDifference;
            set
            {
                timeDifference = value;
                OnPropertyChanged(nameof(TimeDifference));
            }
        }

        public DateTime CreatedDate { get; set; }

        public Brush CardColor
        {
            get => _cardColor;
            set
            {
                if (_cardColor != value)
                {
                    _cardColor = value;
                    OnPropertyChanged(nameof(CardColor));
                }
            }
        }

        /// <summary>
        /// Each instance gets its own brush, parsed once from the hex string. The cast needs the
        /// string to parse as a Color.
        /// </summary>
        private Brush _cardColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e6f0ff"));

        int waitingTime;

        public int WaitingTime
        {
            get => waitingTime;
            set
            {
                waitingTime = value;
                OnPropertyChanged(nameof(WaitingTime));
            }
        }

        /// <summary>
        /// The Hidden default keeps the indicator's layout space reserved. ShowComment uses
        /// Collapsed, which removes the element from layout.
        /// </summary>
        private Visibility inProgress = Visibility.Hidden;
        private string timeDifference = "00:00";

        public Visibility InProgress
        {
            get => inProgress;
            set
            {
                inProgress = value;
                OnPropertyChanged(nameof(InProgress));
            }
        }

        private string comment;

        public string Comment
        {
            get => comment;
            set
            {
                comment = value;
                OnPropertyChanged(nameof(Comment));
                OnPropertyChanged(nameof(ShowComment)); // Notify UI of dependent properties
            }
        }

        public Visibility ShowComment
        {
            // Null, empty or whitespace-only text collapses the element. For example, a comment of
            // "  " yields Collapsed.
            get => string.IsNullOrWhiteSpace(comment) ? Visibility.Collapsed : Visibility.Visible;
        }

        public int WordPressOrderId { get; set; }
    }


    // Item Model
    public class OrderItemModel
    {

        public int LineId { get; set; }
        public string ItemName { get; set; }
        public string ItemComment { get; set; }
        public string ItemCommentPlus { get; set; }
        public string ItemCommentMinus { get; set; }
        public string ItemDescription { get; set; }
        public string Color { get; set; }
    }
}
