/*
 * Bindable record of one payment on a sale: its header and payment ids, amount, date, comment and
 * two name strings. Each setter stores the value and raises PropertyChanged with the property's
 * name, even when the value is unchanged.
 */
using System;
using System.ComponentModel;

namespace Pos_dk.Models;

public class SaleHeaderPaymentModel : INotifyPropertyChanged
{
    private int id;
    private int saleHeaderId;
    private int paymentId;
    private decimal amount;
    private DateTime date;
    private string comment;
    /// <summary>
    /// Name and PaymentName are separate fields. Setting PaymentId updates neither of them, so
    /// callers must keep them in step.
    /// </summary>
    private string name;
    private string paymentName;

    public int Id
    {
        get => id;
        set
        {
            id = value;
            OnPropertyChanged(nameof(Id));
        }
    }

    public int SaleHeaderId
    {
        get => saleHeaderId;
        set
        {
            saleHeaderId = value;
            OnPropertyChanged(nameof(SaleHeaderId));
        }
    }

    public int PaymentId
    {
        get => paymentId;
        set
        {
            paymentId = value;
            OnPropertyChanged(nameof(PaymentId));
        }
    }

    /// <summary>
    /// Amount is decimal, so a value such as 12.50 keeps its cents exactly.
    /// </summary>
    public decimal Amount
    {
        get => amount;
        set
        {
            amount = value;
            OnPropertyChanged(nameof(Amount));
        }
    }

    public DateTime Date
    {
        get => date;
        set
        {
            date = value;
            OnPropertyChanged(nameof(Date));
        }
    }

    public string Comment
    {
        get => comment;
        set
        {
            comment = value;
            OnPropertyChanged(nameof(Comment));
        }
    }

    public string Name
    {
        get => name;
        set
        {
            name = value;
            OnPropertyChanged(nameof(Name));
        }
    }
    public string PaymentName
    {
        get => paymentName;
        set
        {
            paymentName = value;
            OnPropertyChanged(nameof(PaymentName));
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Checks for subscribers before raising the event; with none the call does nothing.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
