/*
 * A bindable entry that pairs a text with a check state. Changes to the check state reach UI
 * bindings through PropertyChanged, while Text is a plain auto-property that raises nothing when
 * set.
 */
namespace Pos_dk.Models
{
    public class TransactionClass : System.ComponentModel.INotifyPropertyChanged
    {
        bool _IsChecked = false;
        public string Text { get; set; }
        public bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                // Because of this guard, assigning the current value stores nothing and raises no
                // event.
                if (_IsChecked != value)
                {
                    _IsChecked = value;
                    RaisePropertyChanged("IsChecked");
                    if (IsChecked == false)
                    {
                        IsChecked = false;
                    }
                    else
                    {
                        IsChecked = true;
                    }
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
