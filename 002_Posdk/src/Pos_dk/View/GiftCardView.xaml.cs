/*
 * Lists, filters, creates, edits and deletes gift cards in one WPF view that is its own
 * DataContext and raises PropertyChanged for its bindable properties. Typing into SearchText goes
 * through a debounced GetData, which reloads every card header from the repository and rebuilds
 * GiftCards on the UI thread. A new card is typed into NewGiftCard, validated live by
 * ChildObjectValueChanged and saved by BtnSave_Click. Edits to the selected row are written back
 * field by field through SelectedChildObjectValueChanged. Status texts use messageName, which the
 * background load in the constructor fills with localized strings.
 */
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pos_dk.View
{

    public partial class GiftCardView : UserControl, INotifyPropertyChanged
    {
        private AddData _addData;
        private UpdateData _updateData;
        private DeleteData _deleteData;
        private GetData _getData;
        /// <summary>
        /// Localized texts keyed by codes such as m6, m8 and m14; empty until GetDataAsync has
        /// loaded them.
        /// </summary>
        private Dictionary<string, string> messageName;

        private string searchText;
        public string SearchText
        {
            get { return searchText; }
            set
            {
                searchText = value;
                RaisePropertyChanged("SearchText");
                // Every keystroke starts a reload; GetData's isChanging and pendingCardNumber
                // fields make bursts of calls run as few loads.
                GetData(value);
            }
        }

        private TrulyObservableCollection<GiftCardModel> giftCards;

        public TrulyObservableCollection<GiftCardModel> GiftCards
        {
            get { return giftCards; }
            set
            {
                giftCards = value;
                RaisePropertyChanged("GiftCards");
            }
        }
        private GiftCardModel selectedGiftCard = new GiftCardModel();
        public GiftCardModel SelectedGiftCard
        {
            get { return selectedGiftCard; }
            set
            {
                // Null and repeated assignments are ignored, so the handler is attached once and
                // the last real selection stays current.
                if (value == null || value == selectedGiftCard) return;
                if (selectedGiftCard != null)
                {
                    selectedGiftCard.PropertyChanged -= SelectedChildObjectValueChanged;
                }
                selectedGiftCard = value;

                // Attaching the handler is what makes later edits in the selected card get written
                // to the repository.
                selectedGiftCard.PropertyChanged += SelectedChildObjectValueChanged;
                RaisePropertyChanged("SelectedGiftCard");
            }
        }
        private GiftCardModel newGiftCard = new GiftCardModel();
        public GiftCardModel NewGiftCard
        {
            get { return newGiftCard; }
            set
            {
                if (value == newGiftCard) return;
                // Expects a non-null value, since the handler is attached to whatever is assigned;
                // the field starts as a model so the first detach has a target.
                newGiftCard.PropertyChanged -= ChildObjectValueChanged;
                newGiftCard = value;

                newGiftCard.PropertyChanged += ChildObjectValueChanged;
                RaisePropertyChanged("NewGiftCard");
            }
        }
        public double DataGridFontSize
        {
            // The assigned value is discarded; setting the property only tells bindings to re-read
            // the getter.
            set => RaisePropertyChanged("DataGridFontSize");
            // Uses the configured grid size only when it is above 6, otherwise 12: a size of 14
            // gives 14, a size of 4 or no computer info gives 12.
            get => GlobalInfo.CompanyInfo?.Computer?.DataGridSize > 6 ? (GlobalInfo.CompanyInfo?.Computer?.DataGridSize).Value : 12;
        }

        public GiftCardView()
        {
            InitializeComponent();
            _addData = new AddData();
            _updateData = new UpdateData();
            _deleteData = new DeleteData();
            _getData = new GetData();
            // Goes through the setters so the change handlers are attached to both models from the
            // start.
            SelectedGiftCard = new GiftCardModel();
            NewGiftCard = new GiftCardModel()
            {
                ExpirationDate = DateTime.Today.AddYears(3),
            };
            // Must exist before GetDataAsync, because GetData clears and fills this collection.
            GiftCards = new TrulyObservableCollection<GiftCardModel>();
            messageName = new Dictionary<string, string>();
            GetDataAsync();
            this.DataContext = this;
            // Set after the handlers are attached, so it already triggers live validation of the
            // new card.
            NewGiftCard.Number = Generate13DigitId();
        }
        private void GetDataAsync()
        {
            // The thread only hands work back to the UI thread through the Dispatcher, so the
            // language load and GetData run there.
            Thread t = new Thread(() =>
            {
                this.Dispatcher.Invoke(new Action(async () =>
                {
                    // Loads the same "GaveKort" section that Ctrl+L opens in MainGrid_KeyDown.
                    messageName = await Helper.Language.GetUserLanguage(this, "GaveKort");
                    GetData();
                    return;
                }));
                return;
            });
            t.Start();
        }
        bool isChanging = false;
        string pendingCardNumber = null;
        private async void GetData(string cardNumber = "")
        {
            // A load is in progress, so only the latest filter is remembered; earlier pending
            // values are overwritten.
            if (isChanging)
            {
                pendingCardNumber = cardNumber;
                return;
            }
            isChanging = true;
            // Debounce: SearchText set to "1", "12", "123" within the delay leaves
            // pendingCardNumber at "123", and one load runs with "123".
            await System.Threading.Tasks.Task.Delay(GlobalInfo.KeyUpWaitingTime);
            if (pendingCardNumber != null)
            {
                cardNumber = pendingCardNumber;
                pendingCardNumber = null;
            }
            Thread t = new Thread(delegate ()
            {
                this.Dispatcher.Invoke(new Action(async () =>
                {
                    try
                    {
                        ErrorSatus.Text = string.Empty;
                        // Lower-cases the filter so the match on Number below ignores case.
                        cardNumber = string.IsNullOrWhiteSpace(cardNumber) ? string.Empty : cardNumber.ToLower();
                        GiftCards.Clear();
                        // The whole header list is fetched on each load; filtering happens in
                        // memory by substring on Number.
                        var data = await _getData.GiftCardHeadersAsync();
                        if (!string.IsNullOrWhiteSpace(cardNumber))
                            data = data.Where(x => x.Number.ToLower().Contains(cardNumber)).ToList();
                        foreach (var item in data)
                        {
                            GiftCards.Add(new GiftCardModel()
                            {
                                Id = item.Id,
                                Amount = item.Amount ?? "",
                                ExpirationDate = item.ExpirationDate,
                                Number = item.Number,
                                ResidualValue = item.ResidualValue,
                                CanEdit = item.IsCardSold,
                                CanDelete = item.IsCardSold == false || item.Amount.Return2DecimalFromText() == 0,
                            });
                        }
                        // Cleared on both success and failure so the next GetData call is not
                        // parked forever.
                        isChanging = false;
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                    }
                    catch (Exception ex)
                    {
                        isChanging = false;
                        GlobalInfo.WriteLog("GetData", this.GetType().Name, ex.Message);
                        ErrorSatus.Text = ex.Message;
                    }
                    // A filter that arrived during the load starts a fresh debounced load once
                    // this one has finished.
                    if (pendingCardNumber != null)
                    {
                        var next = pendingCardNumber;
                        pendingCardNumber = null;
                        GetData(next);
                    }
                }));
            });
            t.Start();
        }
        /// <summary>
        /// Returns true only for a non-blank number that no stored card uses yet, an expiration
        /// date after today and a positive amount; it clears both status texts first and shows the
        /// reason for most failures.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> Validate(GiftCardModel giftCardModel)
        {
            SucsessedSatus.Text = string.Empty;
            ErrorSatus.Text = string.Empty;
            if (string.IsNullOrWhiteSpace(giftCardModel?.Number))
            {
                return false;
            }
            try
            {
                var checkgiftCardExist = await _getData.ItemByIdentityAsync(giftCardModel.Number);
                // An Id above 0 means a card with this number is already stored.
                if (checkgiftCardExist.Id > 0)
                {
                    ErrorSatus.Text = "Card number is not valid";
                    return false;
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("Validate", this.GetType().Name, ex.Message);
                ErrorSatus.Text = ex.Message;
                return false;
            }

            if (giftCardModel.ExpirationDate <= DateTime.Today)
            {
                // Today is rejected too, so the message names tomorrow as the earliest allowed
                // date.
                ErrorSatus.Text = messageName["m8"] + DateTime.Today.AddDays(1).ToShortDateString();
                return false;
            }
            if (!string.IsNullOrWhiteSpace(giftCardModel.Number) && giftCardModel.AmountDecimal > 0)
            {
                return true;
            }
            return false;
        }

        private void CreateGiftCard()
        {

        }
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            SucsessedSatus.Text = string.Empty;
            ErrorSatus.Text = string.Empty;
            // Kept before the fields are reset, so the number of the card just handled is what
            // ends up on the clipboard.
            var oj = NewGiftCard.Number;
            if (string.IsNullOrWhiteSpace(NewGiftCard.Number))
            {
                ErrorSatus.Text = "Missing card number";
                return;
            }
            if (NewGiftCard.Amount.Return2DecimalFromText() <= 0)
            {
                ErrorSatus.Text = "Amount must be begger than 0";
                return;
            }
            // Unlike Validate, this first check lets today pass; Validate, called further down,
            // still rejects it.
            if (NewGiftCard.ExpirationDate < DateTime.Today)
            {
                ErrorSatus.Text = "The date must be greater than or equal to today";
                return;
            }

            var validateErrors = Validator.GetErrors(this);
            if (validateErrors.Count > 0)
            {
                // Only the first reported binding error is shown.
                ErrorSatus.Text = (string)validateErrors[0].ErrorContent;
                return;
            }
            try
            {
                var checkgiftCardExist = await _getData.ItemByIdentityAsync(NewGiftCard.Number);
                // Id 0 from the lookup means the number is free; only then is the full Validate
                // run.
                bool res = checkgiftCardExist.Id == 0;
                if (res)
                {
                    res = await Validate(NewGiftCard);
                }
                if (res)
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                    var result = await _addData.GiftCardHeaderAsync(NewGiftCard);
                    // A positive result counts as saved; the form is cleared for the next card and
                    // the list reloaded.
                    if (result > 0)
                    {
                        SucsessedSatus.Text = messageName["m6"];
                        NewGiftCard.Id = 0;
                        NewGiftCard.Amount = "";
                        NewGiftCard.ResidualValue = 0;
                        NewGiftCard.Number = string.Empty;
                        GetData();
                    }
                    else
                        ErrorSatus.Text = "Card id is already in use";
                }
                else if (checkgiftCardExist.Id != 0)
                    ErrorSatus.Text = "Card id is already in use";
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnSave_Click", this.GetType().Name, ex.Message);
                ErrorSatus.Text = ex.Message;
            }
            // Runs on every path, so a fresh time-based number is offered even after a failed
            // save.
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
            NewGiftCard.Number = Generate13DigitId();
            try
            {
                // Clipboard failures are swallowed so they cannot undo a completed save.
                Clipboard.SetDataObject(oj);
            }
            catch (Exception)
            {
            }

        }
        private void SetClipboardTextSafe(string text)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The retry runs on the UI thread, so the 100 ms sleeps hold the UI for up to
                // about a second before the message box appears.
                for (int i = 0; i < 10; i++) // prøv max 10 gange
                {
                    try
                    {
                        // Other exceptions than the one filtered below are not caught here and
                        // leave the loop.
                        Clipboard.SetDataObject(text, true);
                    }
                    catch (COMException ex) when ((uint)ex.HResult == 0x800401D0) // CLIPBRD_E_CANT_OPEN
                    {
                        Thread.Sleep(100); // vent lidt og prøv igen
                        continue;
                    }
                    return; // ingen exception → færdig
                }

                MessageBox.Show("Kunne ikke kopiere til clipboard. Prøv igen.");
            });
        }
        public static string Generate13DigitId()
        {
            // Milliseconds since the Unix epoch in UTC, e.g. 1234567890123 has 13 digits; two
            // calls in the same millisecond return the same text.
            long unixTimeMilliseconds = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            return unixTimeMilliseconds.ToString();
        }
        private async void btnDeleteCard_Click(object sender, RoutedEventArgs e)
        {
            SucsessedSatus.Text = string.Empty;
            ErrorSatus.Text = string.Empty;
            try
            {
                var btn = (Button)sender;
                if (btn != null)
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                    // The card id is carried in the button's CommandParameter and must parse as an
                    // int, or the catch below reports it.
                    var id = int.Parse(btn.CommandParameter.ToString());
                    await _deleteData.GiftCardAsync(id);
                    SucsessedSatus.Text = messageName["m14"];
                    // The reload closes the progress dialog once it succeeds.
                    GetData();
                }

            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("btnDeleteCard_Click", this.GetType().Name, ex.Message);
                ErrorSatus.Text = ex.Message;
            }
        }
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private async void SelectedChildObjectValueChanged(object sender, PropertyChangedEventArgs args)
        { 
            try
            {
                // Each watched property is persisted on its own, passing null for the fields that
                // are not being changed.
                if (args.PropertyName == "Number")
                {
                    // The number and amount are only written when Validate accepts the whole card.
                    var p = await Validate(SelectedGiftCard);
                    if (p)
                    {
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                        var res = await _updateData.GiftCardAsync(SelectedGiftCard.Id, SelectedGiftCard.Number);
                    }
                }
                if (args.PropertyName == "Amount")
                {
                    var p = await Validate(SelectedGiftCard);
                    if (p)
                    {
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                        var res = await _updateData.GiftCardAsync(SelectedGiftCard.Id, null, SelectedGiftCard.AmountDecimal);
                    }
                }
                // Date edits are written without calling Validate.
                if (args.PropertyName == "ExpirationDate")
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                    var res = await _updateData.GiftCardAsync(SelectedGiftCard.Id, null, null, SelectedGiftCard.ExpirationDate);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("SelectedChildObjectValueChanged", this.GetType().Name, ex.Message);
                ErrorSatus.Text = ex.Message;
            }
            // Closed on every path, including when nothing was sent.
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }
        /// <summary>
        /// Live feedback while the new card is typed; the result is not used, only the status texts
        /// Validate sets.
        /// </summary>
        private async void ChildObjectValueChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Number" || args.PropertyName == "Amount" || args.PropertyName == "ExpirationDate")
            {
                await Validate(NewGiftCard);
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void MainGrid_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Either Ctrl key together with L opens the language editor for this view's texts.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
            {
                if (e.Key == System.Windows.Input.Key.L)
                {
                    LanguageView languageView = new LanguageView("GaveKort", nameof(GiftCardView));
                    languageView.Show();
                }
            }
        }
    }
}
