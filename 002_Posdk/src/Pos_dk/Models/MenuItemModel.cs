/*
 * Bindable menu entry holding a title, key, button name, icon and an optional badge text. Every
 * public setter stores its value in a private backing property and raises PropertyChanged with its
 * own name, even when the value is unchanged.
 */
using MaterialDesignThemes.Wpf;
using System.ComponentModel;

namespace Pos_dk.Models;

public class MenuItemModel : INotifyPropertyChanged
{
    /// <summary>
    /// The backing stores are private auto-properties rather than fields. Strings start empty and
    /// showBadge starts false, so a new item shows no badge and no null text.
    /// </summary>
    private string title { get; set; } = string.Empty;
    private string key { get; set; } = string.Empty;
    private string btnName { get; set; } = string.Empty;
    private PackIconKind icon { get; set; }
    private bool showBadge { get; set; } = false;
    private string badgeText { get; set; } = string.Empty;



    public string Key
    {
        get => key;
        set
        {
            key = value;
            RaisePropertyChanged(nameof(Key));
        }
    }
    public PackIconKind Icon
    {
        get => icon;
        set
        {
            icon = value;
            RaisePropertyChanged(nameof(Icon));
        }
    }

    public bool ShowBadge
    {
        get => showBadge;
        set
        {
            showBadge = value;
            RaisePropertyChanged(nameof(ShowBadge));
        }
    }

    public string BadgeText
    {
        get => badgeText;
        set
        {
            badgeText = value;
            RaisePropertyChanged(nameof(BadgeText));
        }
    }


    public string Title
    {
        get => title;
        set
        {
            title = value;
            RaisePropertyChanged(nameof(Title));
        }
    }

    public string BtnName
    {
        get => btnName;
        set
        {
            btnName = value;
            RaisePropertyChanged(nameof(BtnName));
        }
    }


    // INotifyPropertyChanged implementation
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Only the named property is raised. Setting BadgeText neither changes nor announces
    /// ShowBadge, so callers must toggle ShowBadge themselves.
    /// </summary>
    private void RaisePropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
