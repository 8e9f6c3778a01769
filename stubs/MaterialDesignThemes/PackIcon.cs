// Stand-in for MaterialDesignThemes' PackIcon (Material Design in XAML), which no package registry here
// serves. The glyph comes from the served package Material.Icons: the path data of the MaterialIconKind of
// the same name as the Kind; a kind with no such name draws a blank placeholder of the icon's size.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Material.Icons;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// The icon kinds the POS names (C# and XAML).
    /// </summary>
    public enum PackIconKind
    {
        Account,
        Add,
        ArrowLeft,
        Beach,
        Buffer,
        Calendar,
        CardGiftcard,
        Cart,
        CashRegister,
        ChevronDown,
        ClipboardTextClockOutline,
        Close,
        CloudDownload,
        Contacts,
        ContentCopy,
        ContentPaste,
        ContentSave,
        Delete,
        DeleteForever,
        Faceman,
        FileChartOutline,
        FileExport,
        Fire,
        FolderOpen,
        Keyboard,
        LockOpenVariantOutline,
        LockOutline,
        Logout,
        Menu,
        Minus,
        Octagram,
        Paperclip,
        Pencil,
        Plus,
        PlusMinusVariant,
        Power,
        Refresh,
        Settings,
        SilverwareForkKnife,
        Store,
        TableFurniture,
        Wifi,
        WindowMinimize,
    }

    /// <summary>
    /// An icon of the given Kind; its look (the glyph in Data, filled with Foreground and scaled to the
    /// icon's size, 24 by 24 unless sized) comes from the default style in Controls.xaml.
    /// </summary>
    public class PackIcon : Control
    {
        static PackIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(typeof(PackIcon)));
        }

        public PackIcon()
        {
            UpdateData();
        }

        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
            new FrameworkPropertyMetadata(default(PackIconKind), (d, e) => ((PackIcon)d).UpdateData()));

        private static readonly DependencyPropertyKey DataPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(Data), typeof(Geometry), typeof(PackIcon), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty DataProperty = DataPropertyKey.DependencyProperty;

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        /// <summary>The glyph of Kind in a 24 by 24 box, or null where Material.Icons has no kind of that name.</summary>
        public Geometry Data => (Geometry)GetValue(DataProperty);

        private void UpdateData()
        {
            SetValue(DataPropertyKey, Enum.TryParse(Kind.ToString(), out MaterialIconKind kind)
                ? Geometry.Parse(MaterialIconDataProvider.GetData(kind))
                : null);
        }
    }

    /// <summary>
    /// Markup form <c>{materialDesign:PackIcon Kind=Delete}</c>: gives a new PackIcon of that kind.
    /// </summary>
    [MarkupExtensionReturnType(typeof(PackIcon))]
    public class PackIconExtension : MarkupExtension
    {
        public PackIconKind Kind { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new PackIcon { Kind = Kind };
        }
    }
}
