/*
 * Mutable settings bag for one computer entry: printer names, serial ports, terminal ids, layout
 * sizes, many on/off flags and a nested CashDroModel. Nothing here validates or links values; each
 * property simply stores what a caller assigns.
 */
using Pos_dk.Models.CashDro;
using System;

namespace Pos_dk.Models
{
    public class ComputerModel
    {
        /// <summary>
        /// Creating CashDro here means a new instance never starts with a null CashDro, so callers
        /// can set its members at once; it becomes null only if null is assigned to the property.
        /// </summary>
        public ComputerModel()
        {
            CashDro = new CashDroModel();
        }

        public int Id { get; set; }
        public int ApplicationId { get; set; }
        public string Name { get; set; }
        public string PrinterNameA4 { get; set; }
        public string PrinterNameSmall { get; set; }
        public bool AutoOpenCashDrowerForCash { get; set; }
        public bool AutoOpenCashDrowerForDankort { get; set; }
        public string SerialPortOfBlueTooth { get; set; }
        public string SerialPortOfWeifgt { get; set; }
        public string SerialPortOfLED { get; set; }
        public string WeightName { get; set; }
        public string ReceiptSize { get; set; }
        public bool DefaultPrinter { get; set; }
        public bool Type { get; set; }
        public bool Tax { get; set; }
        public string ReceiptFoder { get; set; }
        public bool ShowCustomerDisplay { get; set; }
        public bool Omsatning { get; set; }
        public string PrinterKitchen { get; set; }
        public bool AutoPrintPos { get; set; }
        /// <summary>
        /// TerminalId is an int while TerminalIdAcquirer and TerminalCPId are strings; they are
        /// separate values and nothing keeps them in step.
        /// </summary>
        public int TerminalId { get; set; }
        public string TerminalIdAcquirer{ get; set; }
        public int DataGridSize { get; set; }
        public bool IsTss { get; set; }
        public bool IsSAFT { get; set; }
        public bool IsGotTrialVersion { get; set; }
        public string CashDrawerComPort { get; set; }
        public string YomaniReceiptPath { get; set; }
        public int TouchButtonSize { get; set; }
        public bool IsMobilePayIntegrated { get; set; }
        public string EvmeBexPosId { get; set; }
        public string LabelPrinter { get; set; }
        public bool EnableResizeWindow { get; set; }
        /// <summary>
        /// One of only three flags that start true, with IsOpenTableViewWhenClosingTable and
        /// IsDescriptionReadOnly; every other bool starts false, numbers start at zero and strings
        /// at null.
        /// </summary>
        public bool AutoSaveResizeTouchLine { get; set; } = true;
        /// <summary>
        /// SaleItemsWidth and SaleItemsHeight are double, unlike the int touch sizes and the
        /// decimal container sizes, so moving a value between them needs an explicit conversion.
        /// </summary>
        public double SaleItemsWidth { get; set; }
        public double SaleItemsHeight { get; set; }
        public bool IsPosPlusActive { get; set; }
        public bool ShowTextInsteadOfIcon { get; set; }
        public bool IsKitchenDisplayActive { get; set; }
        public bool IsKitchenPrinterActive { get; set; }
        public int LabelHeight { get; set; }
        public int LabelWidth { get; set; }
        public bool PrintOrderNo { get; set; }
        public bool PrintAfterOrder { get; set; }
        public int LabelMarginX { get; set; }
        public int LabelMarginY { get; set; }
        public int ThermalPrinterMarginX { get; set; }
        public string CashGuardSerialPort { get; set; }
        public string ScannerSerialPort { get; set; }
        public bool IsSignOutAfterEachSale { get; set; }
        public bool IsSignOutAfterEachOrder { get; set; }
        public bool IsSignOutWhenClosingTable { get; set; }
        public bool IsOpenTableViewWhenClosingTable { get; set; } = true;
        public bool IsDescriptionReadOnly { get; set; } = true;
        /// <summary>
        /// A plain int with no range check; zero and negative values are stored as given.
        /// </summary>
        public int AutoSignOutInSeconds { get; set; }
        public bool IsDarkTheme { get; set; }
        public bool IsGlobalServersAccessEnabled { get; set; }
        public int AspNetDALVARIOClientId { get; set; }
        public int AspNetDALVARIOClientHeaderId { get; set; }
        public string TerminalCPId { get; set; }
        public string ApiKey { get; set; }
        public string ApiSecret { get; set; }
        public bool IsDisableBarcodePrint { get; set; }
        public CashDroModel CashDro { get; set; }
        public bool IsRestaurant { get; set; }
        public bool IsUpdateQuantityIfItemExists { get; set; }
        public int TouchLineWidth { get; set; }
        public int TouchLineHeight { get; set; }
        public int TouchLineMarginRight { get; set; }
        public int TouchLineMarginBottom { get; set; }
        public int TouchHeaderWidth { get; set; }
        public int TouchHeaderHeight { get; set; }
        public int TouchHeaderMarginRight { get; set; }
        public int TouchHeaderMarginBottom { get; set; }
        public bool IsExtraItemsAlwaysVisible { get; set; }
        public bool IsEnableEditItemInSaleWindow { get; set; }
        public bool IsEnableMaximizeTouchItemView { get; set; }
        public bool IsVerticalSwiping { get; set; }
        public bool IsAddContainerNameToItemName { get; set; }
        public bool IsEnableTouchKeyboard { get; set; }
        public bool IsExpandContainers { get; set; }
        public bool IsPrintDeletedItemInKitchen { get; set; }
        /// <summary>
        /// Decimal starting at 0 until assigned; no relation to other amounts is kept here.
        /// </summary>
        public decimal StartAmount { get; set; }
        public bool IsAutoStartSaleInDigitalPayment { get; set; }
        public bool IsAutoStartSaleInCashPayment { get; set; }
        public bool IsPrintKitchenItemsSeparately { get; set; }
        /// <summary>
        /// Nullable so that an unset time (null) stays distinct from a zero TimeSpan; read HasValue
        /// before Value, or Value throws on null.
        /// </summary>
        public TimeSpan? AutoShutdownTime { get; set; }
        /// <summary>
        /// LabelMaxFontSize and LabelMinFontSize are independent floats; nothing ensures the
        /// maximum is at least the minimum, and both default to 0.
        /// </summary>
        public float LabelMaxFontSize { get; set; }
        public float LabelMinFontSize { get; set; }
        public decimal ContainerWidth { get; set; }
        public decimal ContainerHeight { get; set; }
        public decimal ContainerButtonWidth { get; set; }
        public decimal ContainerButtonMinHeight { get; set; }
        public bool MergeInvoiceLinesInPrint { get; set; }
        public bool UseTransferControl { get; set; }
    }
}
