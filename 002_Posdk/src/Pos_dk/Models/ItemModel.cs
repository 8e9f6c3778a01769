/*
 * Edit and display model for one product: identifiers, prices held as text, descriptive fields,
 * flags, history values and the lookup lists that a product form binds to. Every price-like setter
 * passes the current text and the new value to TryParse.AcceptDecimal, and the helper returns the
 * string that is kept. Weight and volume exclude each other, because each setter clears the other
 * when it receives a positive value. Only the ingredients text takes part in IChangeTracking.
 * IsChanged compares it with a snapshot that AcceptChanges refreshes, so callers load an item,
 * call AcceptChanges, and only then read IsChanged after edits.
 */
using Pos_dk.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Pos_dk.Models
{
    public class ItemModel : INotifyPropertyChanged, IChangeTracking
    {
        #region Variables
        int id;
        int taxId;
        int categoryId;
        int producerId;
        int groupId;
        int unitId;
        int barcodeTypeId;
        /// <summary>
        /// Row, Column and Weight are nullable. The Weight setter treats null like zero, and
        /// neither of them clears the volume.
        /// </summary>
        int? row;
        int? column;
        int? weight;
        int itemNumber;
        int offerId;
        int quantity;
        int wordPressId;
        string volumeLiter;
        /// <summary>
        /// Prices and the cost price are kept as text rather than decimals. Anything that needs a
        /// number must parse them.
        /// </summary>
        string price;
        string specialPrice1;
        string specialPrice2;
        string specialPrice3;
        string specialPrice4;
        string specialPrice5;
        string specialPrice6;
        string specialPrice7;
        string specialPrice8;
        string specialPrice9;
        string specialPrice10;
        string costPrice;
        string kommontar;
        string producent;
        string taxname;
        string passage;
        string stregkode;
        string modelnr;
        string groupName;
        string beskrivelse;
        string ingredients;
        /// <summary>
        /// Snapshot of Ingredients taken by AcceptChanges. It starts as null, so before the first
        /// AcceptChanges any non-null Ingredients value reads as changed.
        /// </summary>
        string _originalingredients;

        bool medsetreg;
        bool losvaegt;
        bool isVisibleInWebSite;
        bool isItemHasLocation;
        bool isItemHasTouchButton;
        bool canDelete;
        /// <summary>
        /// A plain flag set by callers. It is separate from IsChanged, and no code in this class
        /// updates it.
        /// </summary>
        bool itemIsChanged;

        /// <summary>
        /// Holds the time the object was created until a caller assigns Dato.
        /// </summary>
        DateTime dato = DateTime.Now;
        decimal taxPercent;
        string unitName;
        string descriptionOrModelNo;
        int totalRows;
        DateTime lastChange;
        string modifiedBy;
        long historyId;
        string storeName;
        int groupMiniAge;
        string categoryName;
        string producerName;
        bool isUploadedToCloud;
        string description;

        /// <summary>
        /// Lookup lists for the form's dropdowns. The matching Selected properties further down
        /// hold the chosen entry.
        /// </summary>
        List<GroupModel> groups;
        List<TaxModel> taxes;
        List<CategoryModel> categories;
        List<UnitModel> units;
        List<ProducerModel> producers;

        GroupModel selectedGroup;
        TaxModel selectedTax;
        CategoryModel selectedCategory;
        UnitModel selectedUnit;
        ProducerModel selectedProducer;

        List<TouchHeaderModel> touchHeaders;
        TouchHeaderModel selectedTouchHeader;

        List<BarcodeTypeModel> barcodeTypes;
        BarcodeTypeModel selectedBarcodeType;
        string groupMiniAgeColor;
        bool isApi;
        int displayPrice;
        int priceifqty;
        int ifQuantity;
        decimal ifqtyprice;
        bool usePriceOneTime;
        int group;
        int pcs;
        string openItemIdOrName;
        #endregion



        /// <summary>
        /// Starts every lookup list empty rather than null, so a bound dropdown has a list to show
        /// before data is loaded. The list setters can still replace them with null later.
        /// </summary>
        public ItemModel()
        {
            groups = new List<GroupModel>();
            taxes = new List<TaxModel>();
            categories = new List<CategoryModel>();
            units = new List<UnitModel>();
            producers = new List<ProducerModel>();
            touchHeaders = new List<TouchHeaderModel>();
            barcodeTypes = new List<BarcodeTypeModel>();
        }

        /// <summary>
        /// Metode til at reset alle simple properties
        /// </summary>
        public void ResetSimpleProperties()
        {
            // Each value is reset through its property, so every reset raises PropertyChanged and
            // runs the same filtering as typed input.
            Id = 0;
            // Row and Column return to null while Weight is set to 0. A zero weight never clears
            // VolumeLiter, which is why the volume is reset separately on the next line.
            Row = null;
            Column = null;
            Weight = 0;
            VolumeLiter = string.Empty;
            // Price and the special prices are reset through the same AcceptDecimal filter as
            // typed input, so the stored result is whatever that helper returns.
            Price = string.Empty;
            SpecialPrice1 = string.Empty;
            SpecialPrice2 = string.Empty;
            SpecialPrice3 = string.Empty;
            SpecialPrice4 = string.Empty;
            SpecialPrice5 = string.Empty;
            SpecialPrice6 = string.Empty;
            SpecialPrice7 = string.Empty;
            SpecialPrice8 = string.Empty;
            SpecialPrice9 = string.Empty;
            SpecialPrice10 = string.Empty;
            CostPrice = string.Empty;
            Kommontar = string.Empty;
            Producent = string.Empty;
            Taxname = string.Empty;
            Passage = string.Empty;
            Stregkode = string.Empty;
            Modelnr = string.Empty;
            GroupName = string.Empty;
            Beskrivelse = string.Empty;
            Medsetreg = false;
            Losvaegt = false;
            IsVisibleInWebSite = false;
            IsItemHasLocation = false;
            ItemNumber = 0;
            OfferId = 0;
            // Resetting Ingredients also recomputes IsChanged against the last AcceptChanges
            // snapshot, so a reset item can report a change. Lookup ids, selections, lists,
            // Quantity, TaxPercent, Dato and the history fields are left as they are.
            Ingredients = string.Empty;
        }

        public void ResetSelectedProperties()
        {

        }

        #region Properties til variable

        /// <summary>
        /// Simple properties like these store the value and always raise PropertyChanged, even when
        /// the value is unchanged. None of them validates its input.
        /// </summary>
        public int Id { get => id; set { id = value; RaisePropertyChanged("Id"); } }
        public int TaxId { get => taxId; set { taxId = value; RaisePropertyChanged("TaxId"); } }
        /// <summary>
        /// TaxPercent is stored independently of TaxId and SelectedTax. Setting any one of them
        /// does not update the others.
        /// </summary>
        public decimal TaxPercent { get => taxPercent; set { taxPercent = value; RaisePropertyChanged("TaxPercent"); } }
        public int CategoryId { get => categoryId; set { categoryId = value; RaisePropertyChanged("CategoryId"); } }
        public int ProducerId { get => producerId; set { producerId = value; RaisePropertyChanged("ProducerId"); } }
        public int GroupId { get => groupId; set { groupId = value; RaisePropertyChanged("GroupId"); } }
        public int UnitId { get => unitId; set { unitId = value; RaisePropertyChanged("UnitId"); } }
        public int BarcodeTypeId { get => barcodeTypeId; set { barcodeTypeId = value; RaisePropertyChanged("BarcodeTypeId"); } }
        public int? Row { get => row; set { row = value; RaisePropertyChanged("Row"); } }
        public int? Column { get => column; set { column = value; RaisePropertyChanged("Column"); } }

        /// <summary>
        /// A positive weight clears VolumeLiter first and then stores the weight. Null or zero
        /// leaves the volume untouched, because a lifted comparison of null with 0 is false.
        /// </summary>
        public int? Weight
        {
            get => weight;
            set
            {
                if (value > 0)
                {
                    // Cleared through the property, so VolumeLiter's own filter and notification
                    // run as well.
                    VolumeLiter = string.Empty;
                }
                weight = value;
                RaisePropertyChanged("Weight");
            }
        }
        public int ItemNumber { get => itemNumber; set { itemNumber = value; RaisePropertyChanged("ItemNumber"); } }
        public int OfferId { get => offerId; set { offerId = value; RaisePropertyChanged("OfferId"); } }
        public int Quantity { get => quantity; set { quantity = value; RaisePropertyChanged("Quantity"); } }
        public int WordPressId { get => wordPressId; set { wordPressId = value; RaisePropertyChanged("WordPressId"); } }
        public int TotalRows { get => totalRows; set { totalRows = value; RaisePropertyChanged("TotalRows"); } }
        public string VolumeLiter
        {
            get => volumeLiter;
            set
            {
                // AcceptDecimal receives the current text and the proposed text and returns the
                // string that is stored. What it accepts is decided inside that helper, not here.
                volumeLiter = Helper.TryParse.AcceptDecimal(volumeLiter, value);
                // A kept volume that parses above zero sets Weight to 0, and because Weight only
                // clears the volume for positive values, this does not loop back. Example: if the
                // kept text parses to 0.5, Weight goes from 500 to 0, and the Weight setter sees 0
                // and leaves the volume alone.
                if (TryParse.ReturnDecimalFromText(volumeLiter) > 0)
                {
                    Weight = 0;
                }
                RaisePropertyChanged("VolumeLiter");
            }
        }
        /// <summary>
        /// All price fields, including the ten special prices and CostPrice, use the same filter.
        /// As a result they stay strings, and every reader has to parse them.
        /// </summary>
        public string Price
        {
            get => price;
            set
            {
                price = Helper.TryParse.AcceptDecimal(price, value);
                RaisePropertyChanged("Price");
            }
        }
        public string SpecialPrice1
        {
            get => specialPrice1;
            set
            {
                specialPrice1 = Helper.TryParse.AcceptDecimal(specialPrice1, value);
                RaisePropertyChanged("SpecialPrice1");
            }
        }
        public string SpecialPrice2
        {
            get => specialPrice2;
            set
            {
                specialPrice2 = Helper.TryParse.AcceptDecimal(specialPrice2, value);
                RaisePropertyChanged("SpecialPrice2");
            }
        }
        public string SpecialPrice3
        {
            get => specialPrice3;
            set
            {
                specialPrice3 = Helper.TryParse.AcceptDecimal(specialPrice3, value);
                RaisePropertyChanged("SpecialPrice3");
            }
        }
        public string SpecialPrice4
        {
            get => specialPrice4;
            set
            {
                specialPrice4 = Helper.TryParse.AcceptDecimal(specialPrice4, value);
                RaisePropertyChanged("SpecialPrice4");
            }
        }
        public string SpecialPrice5
        {
            get => specialPrice5;
            set
            {
                specialPrice5 = Helper.TryParse.AcceptDecimal(specialPrice5, value);
                RaisePropertyChanged("SpecialPrice5");
            }
        }
        public string SpecialPrice6
        {
            get => specialPrice6;
            set
            {
                specialPrice6 = Helper.TryParse.AcceptDecimal(specialPrice6, value);
                RaisePropertyChanged("SpecialPrice6");
            }
        }
        public string SpecialPrice7
        {
            get => specialPrice7;
            set
            {
                specialPrice7 = Helper.TryParse.AcceptDecimal(specialPrice7, value);
                RaisePropertyChanged("SpecialPrice7");
            }
        }
        public string SpecialPrice8
        {
            get => specialPrice8;
            set
            {
                specialPrice8 = Helper.TryParse.AcceptDecimal(specialPrice8, value);
                RaisePropertyChanged("SpecialPrice8");
            }
        }
        public string SpecialPrice9
        {
            get => specialPrice9;
            set
            {
                specialPrice9 = Helper.TryParse.AcceptDecimal(specialPrice9, value);
                RaisePropertyChanged("SpecialPrice9");
            }
        }
        public string SpecialPrice10
        {
            get => specialPrice10;
            set
            {
                specialPrice10 = Helper.TryParse.AcceptDecimal(specialPrice10, value);
                RaisePropertyChanged("SpecialPrice10");
            }
        }
        public string CostPrice
        {
            get => costPrice;
            set
            {
                costPrice = Helper.TryParse.AcceptDecimal(costPrice, value);
                RaisePropertyChanged("CostPrice");
            }
        }
        public string Kommontar { get => kommontar; set { kommontar = value; RaisePropertyChanged("Kommontar"); } }
        public string Producent { get => producent; set { producent = value; RaisePropertyChanged("Producent"); } }
        public string Taxname { get => taxname; set { taxname = value; RaisePropertyChanged("Taxname"); } }
        public string Passage { get => passage; set { passage = value; RaisePropertyChanged("Passage"); } }
        public string Stregkode { get => stregkode; set { stregkode = value; RaisePropertyChanged("Stregkode"); } }
        public string Modelnr { get => modelnr; set { modelnr = value; RaisePropertyChanged("Modelnr"); } }
        public string GroupName { get => groupName; set { groupName = value; RaisePropertyChanged("GroupName"); } }
        public string CategoryName { get => categoryName; set { categoryName = value; RaisePropertyChanged("CategoryName"); } }
        public string ProducerName { get => producerName; set { producerName = value; RaisePropertyChanged("ProducerName"); } }
        public string Beskrivelse { get => beskrivelse; set { beskrivelse = value; RaisePropertyChanged("Beskrivelse"); } }
        /// <summary>
        /// Each assignment re-evaluates IsChanged by a plain ordinal string comparison with the
        /// snapshot. Example: with the snapshot "salt", setting "salt, pepper" gives true, and
        /// setting "salt" again gives false.
        /// </summary>
        public string Ingredients
        {
            get => ingredients;
            set
            {
                ingredients = value;
                RaisePropertyChanged(nameof(Ingredients));
                IsChanged = ingredients != _originalingredients;
            }
        }
        public bool Medsetreg { get => medsetreg; set { medsetreg = value; RaisePropertyChanged("Medsetreg"); } }
        public bool Losvaegt { get => losvaegt; set { losvaegt = value; RaisePropertyChanged("Losvaegt"); } }
        public bool IsVisibleInWebSite { get => isVisibleInWebSite; set { isVisibleInWebSite = value; RaisePropertyChanged("IsVisibleInWebSite"); } }
        public bool IsItemHasLocation { get => isItemHasLocation; set { isItemHasLocation = value; RaisePropertyChanged("IsItemHasLocation"); } }
        public bool IsItemHasTouchButton { get => isItemHasTouchButton; set { isItemHasTouchButton = value; RaisePropertyChanged("IsItemHasTouchButton"); } }
        public bool CanDelete { get => canDelete; set { canDelete = value; RaisePropertyChanged("CanDelete"); } }
        public DateTime Dato { get => dato; set { dato = value; RaisePropertyChanged("Dato"); } }
        public string UnitName { get => unitName; set { unitName = value; RaisePropertyChanged("UnitName"); } }
        /// <summary>
        /// Stored as given. It is not built from Description or Modelnr in this class.
        /// </summary>
        public string DescriptionOrModelNo { get => descriptionOrModelNo; set { descriptionOrModelNo = value; RaisePropertyChanged("DescriptionOrModelNo"); } }
        public bool IsUploadedToCloud { get => isUploadedToCloud; set { isUploadedToCloud = value; RaisePropertyChanged("IsUploadedToCloud"); } }
        /// <summary>
        /// Description and Beskrivelse are separate fields with separate notifications. Setting one
        /// does not set the other.
        /// </summary>
        public string Description { get => description; set { description = value; RaisePropertyChanged("Description"); } }
        public bool ItemIsChanged { get => itemIsChanged; set { itemIsChanged = value; RaisePropertyChanged("ItemIsChanged"); } }
        /// <summary>
        /// Sale options the sale view reads when a touch item is chosen; filled where the item's query
        /// returns columns of these names.
        /// </summary>
        public bool IsApi { get => isApi; set { isApi = value; RaisePropertyChanged("IsApi"); } }
        public int DisplayPrice { get => displayPrice; set { displayPrice = value; RaisePropertyChanged("DisplayPrice"); } }
        public int Priceifqty { get => priceifqty; set { priceifqty = value; RaisePropertyChanged("Priceifqty"); } }
        public int IfQuantity { get => ifQuantity; set { ifQuantity = value; RaisePropertyChanged("IfQuantity"); } }
        public decimal Ifqtyprice { get => ifqtyprice; set { ifqtyprice = value; RaisePropertyChanged("Ifqtyprice"); } }
        public bool UsePriceOneTime { get => usePriceOneTime; set { usePriceOneTime = value; RaisePropertyChanged("UsePriceOneTime"); } }
        public int Group { get => group; set { group = value; RaisePropertyChanged("Group"); } }
        /// <summary>
        /// Pieces and the open item's id or name, which the sale view copies from the option chosen for a touched item.
        /// </summary>
        public int Pcs { get => pcs; set { pcs = value; RaisePropertyChanged("Pcs"); } }
        public string OpenItemIdOrName { get => openItemIdOrName; set { openItemIdOrName = value; RaisePropertyChanged("OpenItemIdOrName"); } }
        #endregion

        #region Dropdown Properties

        /// <summary>
        /// Assigning a new list raises PropertyChanged for the list only. The current selection is
        /// neither cleared nor checked against the new list.
        /// </summary>
        public List<GroupModel> Groups
        {
            get => groups;
            set
            {
                groups = value;
                RaisePropertyChanged("Groups");
            }
        }

        public List<TaxModel> Taxes
        {
            get => taxes;
            set
            {
                taxes = value;
                RaisePropertyChanged("Taxes");
            }
        }

        public List<CategoryModel> Categories
        {
            get => categories;
            set
            {
                categories = value;
                RaisePropertyChanged("Categories");
            }
        }

        public List<UnitModel> Units
        {
            get => units;
            set
            {
                units = value;
                RaisePropertyChanged("Units");
            }
        }

        public List<ProducerModel> Producers
        {
            get => producers;
            set
            {
                producers = value;
                RaisePropertyChanged("Producers");
            }
        }

        /// <summary>
        /// Selections are independent of the id and name fields. Choosing a group here does not
        /// change GroupId or GroupName, and the same holds for tax, category, unit, producer and
        /// barcode type.
        /// </summary>
        public GroupModel SelectedGroup
        {
            get => selectedGroup;
            set
            {
                selectedGroup = value;
                RaisePropertyChanged("SelectedGroup");
            }
        }

        public TaxModel SelectedTax
        {
            get => selectedTax;
            set
            {
                selectedTax = value;
                RaisePropertyChanged("SelectedTax");
            }
        }

        public CategoryModel SelectedCategory
        {
            get => selectedCategory;
            set
            {
                selectedCategory = value;
                RaisePropertyChanged("SelectedCategory");
            }
        }

        public UnitModel SelectedUnit
        {
            get => selectedUnit;
            set
            {
                selectedUnit = value;
                RaisePropertyChanged("SelectedUnit");
            }
        }

        public ProducerModel SelectedProducer
        {
            get => selectedProducer;
            set
            {
                selectedProducer = value;
                RaisePropertyChanged("SelectedProducer");
            }
        }

        public List<TouchHeaderModel> TouchHeaders
        {
            get => touchHeaders;
            set
            {
                touchHeaders = value;
                RaisePropertyChanged("TouchHeaders");
            }
        }

        /// <summary>
        /// The touch header choice has no matching id field in this class.
        /// </summary>
        public TouchHeaderModel SelectedTouchHeader
        {
            get => selectedTouchHeader;
            set
            {
                selectedTouchHeader = value;
                RaisePropertyChanged("SelectedTouchHeader");
            }
        }

        public List<BarcodeTypeModel> BarcodeTypes
        {
            get => barcodeTypes;
            set
            {
                barcodeTypes = value;
                RaisePropertyChanged("BarcodeTypes");
            }
        }

        public BarcodeTypeModel SelectedBarcodeType
        {
            get => selectedBarcodeType;
            set
            {
                selectedBarcodeType = value;
                RaisePropertyChanged("SelectedBarcodeType");
            }
        }

        #endregion

        /// <summary>
        /// History and store values set by callers. Nothing in this class updates them when other
        /// properties change.
        /// </summary>
        public long HistoryId { get { return historyId; } set { historyId = value; RaisePropertyChanged("HistoryId"); } }
        public DateTime LastChange { get { return lastChange; } set { lastChange = value; RaisePropertyChanged("LastChange"); } }
        public string ModifiedBy { get { return modifiedBy; } set { modifiedBy = value; RaisePropertyChanged("ModifiedBy"); } }
        public string StoreName { get { return storeName; } set { storeName = value; RaisePropertyChanged("StoreName"); } }
        public int GroupMiniAge { get { return groupMiniAge; } set { groupMiniAge = value; RaisePropertyChanged("GroupMiniAge"); } }

        /// <summary>
        /// Text supplied by callers. No code here derives it from GroupMiniAge.
        /// </summary>
        public string GroupMiniAgeColor
        {
            get => groupMiniAgeColor;
            set
            {
                groupMiniAgeColor = value;
                RaisePropertyChanged("GroupMiniAgeColor");
            }
        }

        /// <summary>
        /// Required by IChangeTracking. It is an auto-property, so changes to it raise no
        /// PropertyChanged, and a bound view will not refresh on it.
        /// </summary>
        public bool IsChanged { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a handler is attached.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Takes the current ingredients as the new baseline and clears IsChanged. Call it right
        /// after loading an item, or the loaded text counts as a change.
        /// </summary>
        public void AcceptChanges() //Custom implementation using IChangeTracking interface
        {
            _originalingredients = ingredients;
            IsChanged = false;
        }
    }
}
