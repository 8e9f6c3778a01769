// Stand-in for MaterialDesignThemes' PackIcon (Material Design in XAML), which no package registry here
// serves. The icon keeps its Kind but draws a blank placeholder of the icon's size instead of the glyph.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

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
    /// An icon of the given Kind; its look (a blank square of 24 by 24 unless sized) comes from the
    /// default style in Controls.xaml.
    /// </summary>
    public class PackIcon : Control
    {
        static PackIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(typeof(PackIcon)));
        }

        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon), new FrameworkPropertyMetadata(default(PackIconKind)));

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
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
