/*
 * Loads the interface texts of one screen in the user's language into an observable list that the
 * grid shows, filtered by the search text. Each change to the search text starts a reload after a
 * pause, and a flag lets only one reload run at a time. Saving writes every edited row one by one.
 * It then unregisters the screen from the messenger and drops its cached controls, whether or not
 * each write succeeded.
 */
namespace Pos_dk.View
{
    using MaterialDesignThemes.Wpf;
    using Pos_dk.Helper;
    using Pos_dk.Models;
    using Pos_dk.Repository;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using TextBox = System.Windows.Controls.TextBox;

    /// <summary>
    /// Interaction logic for LanguageView.xaml
    /// </summary>
    public partial class LanguageView : System.Windows.Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Key passed to the text query; _className is used only on save to find the screen's
        /// registry and cache entries.
        /// </summary>
        private readonly string _dbcClassName;
        private readonly string _className;
        private GetData _getData = null;
        private UpdateData _updateData = null;
        private System.Collections.ObjectModel.ObservableCollection<LanguageModel> languageTextList;
        private string searchText;
        /// <summary>
        /// Set from the start of a reload until its fetch ends; any reload requested meanwhile
        /// returns at once, and a changed search text is reloaded when the fetch ends.
        /// </summary>
        private bool isChanging;

        public LanguageView(string dbcClassName, string className)
        {
            InitializeComponent();
            this._getData = new GetData();
            this._updateData = new UpdateData();

            this._dbcClassName = dbcClassName;
            this._className = className;

            // Assigned to the field rather than the property so that setup starts only one reload,
            // on the next line.
            this.searchText = "";
            this.LanguageTextList = new System.Collections.ObjectModel.ObservableCollection<LanguageModel>();
            this.GetLanguageText();
            this.DataContext = this;
        }

        public System.Collections.ObjectModel.ObservableCollection<LanguageModel> LanguageTextList
        {
            get => languageTextList; set
            {
                this.languageTextList = value;
                this.OnPropertyChanged(nameof(LanguageTextList));
            }
        }
        public string SearchText
        {
            get => searchText; set
            {
                // A null from the binding is stored as empty, so the query always gets a string.
                this.searchText = value ?? string.Empty;
                this.OnPropertyChanged(nameof(SearchText));
                this.GetLanguageText();
            }
        }

        private async void GetLanguageText()
        {
            if (this.isChanging) return;
            this.isChanging = true;
            // SearchText is read only after this pause, so keystrokes typed during it end up in
            // one query.
            await Task.Delay(GlobalInfo.KeyUpWaitingTime);
            var thread = new System.Threading.Thread(() =>
            {
                // The bound collection may only be changed on the UI thread, so the fetch and
                // refill run through the dispatcher.
                Dispatcher.Invoke(async () =>
                {
                    var query = this.SearchText;
                    try
                    {
                        this.LanguageTextList.Clear();
                        this.LanguageTextList.AddRange(await this._getData.LanguageAsyncOld(this._dbcClassName, GlobalInfo.Userlanguage, query));
                        // Cleared on both the success and the error path; otherwise every later
                        // search would return early.
                        this.isChanging = false;
                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog(nameof(GetLanguageText), this.GetType().Name, ex.Message);
                        this.isChanging = false;
                    }
                    if (query != this.SearchText) this.GetLanguageText();
                });
            });
            thread.Start();
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Only rows flagged as changed are written; a failed write is logged and shown, and
            // the loop goes on with the next row.
            foreach (var item in this.LanguageTextList.Where(x => x.IsChanged == true))
            {
                try
                {
                    await this._updateData.LanguageAsync(item.Id, item.Language, GlobalInfo.Userlanguage);
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog(nameof(BtnSave_Click), this.GetType().Name, ex.Message);
                    MessageBoxCustom messageBoxCustom = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                    messageBoxCustom.ShowDialog();
                }
            }

            Pos_dk.Helper.Messenger.UnregisterUserControl(this._className);
            // Suffix match: a _className of "SalesView" removes every entry whose Uri ends in
            // "SalesView".
            GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith(this._className));

        }


    }
}
