/*
 * Holds the bindable state of a sales report screen: a busy flag, the selected invoice header, a
 * count, the invoice header rows and nine header captions. Every setter stores its value and
 * raises a change notification through Caliburn.Micro's PropertyChangedBase, so bound views
 * refresh. Notifications fire even when the new value equals the old one. QueryInProgress lets a
 * data source report a running query through DataSourceHit.
 */
using Caliburn.Micro;
using Pos_dk.Models;
using System.Collections.ObjectModel;

namespace Pos_dk.Helper
{
    public class ReportSaleHelper:PropertyChangedBase, INotifyDataSourceHit
    {
        private bool busy;
        private InvoiceHeader _selectedItem;
        private int count;
        private string _Header1;
        private string _Header2;
        private string _Header3;
        private string _Header4;
        private string _Header5;
        private string _Header6;
        private string _Header7;
        private string _Header8;
        private string _Header9;
        private ObservableCollection<InvoiceHeader> items;
        private bool dataSourceHit;

        /// <summary>
        /// Starts with an empty collection, so bindings to Items see no null until a caller
        /// replaces it.
        /// </summary>
        public ReportSaleHelper()
        {
            items = new ObservableCollection<InvoiceHeader>();
        }

        public bool Busy
        {
            get { return busy; }
            set { busy = value; NotifyOfPropertyChange(() => Busy); }
        }
        public InvoiceHeader SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange(() => SelectedItem);
            }
        }
        public int Count
        {
            get { return count; }
            set { count = value; NotifyOfPropertyChange(() => Count); }
        }
        /// <summary>
        /// Replacing the collection raises a notification for Items. Adding to or removing from the
        /// current collection is reported by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<InvoiceHeader> Items
        {
            get { return items; }
            set { items = value; NotifyOfPropertyChange(() => Items); }
        }

        /// <summary>
        /// Mirrors the last flag passed to QueryInProgress, which views can bind to.
        /// </summary>
        public bool DataSourceHit { get => dataSourceHit; set { dataSourceHit = value; NotifyOfPropertyChange(()=> DataSourceHit); } }

        /// <summary>
        /// Implements INotifyDataSourceHit by copying the flag into DataSourceHit, which raises its
        /// own notification.
        /// </summary>
        public void QueryInProgress(bool inProgress)
        {
            DataSourceHit = inProgress;
        }
        /// <summary>
        /// Header1 to Header9 hold caption texts, and each raises a notification for its own name
        /// only.
        /// </summary>
        public string Header1
        {
            get => _Header1; set
            {
                _Header1 = value;
                this.NotifyOfPropertyChange(() => Header1);
            }
        }
        public string Header2
        {
            get => _Header2; set
            {
                _Header2 = value;
                this.NotifyOfPropertyChange(() => Header2);
            }
        }
        public string Header3
        {
            get => _Header3; set
            {
                _Header3 = value;
                this.NotifyOfPropertyChange(() => Header3);
            }
        }
        public string Header4
        {
            get => _Header4; set
            {
                _Header4 = value;
                this.NotifyOfPropertyChange(() => Header4);
            }
        }
        public string Header5
        {
            get => _Header5; set
            {
                _Header5 = value;
                this.NotifyOfPropertyChange(() => Header5);
            }
        }
        public string Header6
        {
            get => _Header6; set
            {
                _Header6 = value;
                this.NotifyOfPropertyChange(() => Header6);
            }
        }
        public string Header7
        {
            get => _Header7; set
            {
                _Header7 = value;
                this.NotifyOfPropertyChange(() => Header7);
            }
        }
        public string Header8
        {
            get => _Header8; set
            {
                _Header8 = value;
                this.NotifyOfPropertyChange(() => Header8);
            }
        }
        public string Header9
        {
            get => _Header9; set
            {
                _Header9 = value;
                this.NotifyOfPropertyChange(() => Header9);
            }
        }
    }
}
