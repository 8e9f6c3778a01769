/*
 * Holds the settings needed to reach the payment API (base URL, client credentials, subscription
 * key and merchant serial number) in a form a WPF view can bind to. Each setting property writes
 * its private field and then raises PropertyChanged with its own name, so bound controls refresh.
 * MobilePayAuth is a plain auto-property created in the constructor, and replacing it raises no
 * notification.
 */
using System.ComponentModel;

namespace Pos_dk.Models.Mobilepay 
{
    /// <summary>
    /// Represents the basic information for Mobile Pay transactions.
    /// </summary>
    public class MobilePayBasInfo_Model : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the notifying properties; writing these directly skips
        /// PropertyChanged, so bound views would not refresh.
        /// </summary>
        private int id;
        private string baseUrl;
        private string clientId;
        private string clientSecret;
        private string subscriptionKey;
        private string merchantSerialNumber;

        /// <summary>
        /// Initializes a new instance of the <see cref="MobilePayBasInfo_Model"/> class.
        /// </summary>
        public MobilePayBasInfo_Model()
        {
            // Callers can read or fill MobilePayAuth right after construction without a null
            // check, and none of the setters replace it.
            MobilePayAuth = new MP_AuthModel();
        }

        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        public int Id
        {
            get { return id; }
            set
            {
                // The event fires on every set, even when the new value equals the old one, so
                // listeners may see repeated notifications.
                id = value;
                // The string passed must match the property name exactly; a mismatch leaves
                // bindings on Id showing the old value.
                RaisePropertyChanged("Id");
            }
        }

        /// <summary>
        /// Gets or sets the base URL.
        /// </summary>
        public string BaseUrl
        {
            get { return baseUrl; }
            set
            {
                baseUrl = value;
                RaisePropertyChanged("BaseUrl");
            }
        }

        /// <summary>
        /// Gets or sets the client ID.
        /// </summary>
        public string ClientId
        {
            get { return clientId; }
            set
            {
                clientId = value;
                RaisePropertyChanged("ClientId");
            }
        }

        /// <summary>
        /// Gets or sets the client secret.
        /// </summary>
        public string ClientSecret
        {
            get { return clientSecret; }
            set
            {
                clientSecret = value;
                RaisePropertyChanged("ClientSecret");
            }
        }

        /// <summary>
        /// Gets or sets the subscription key.
        /// </summary>
        public string SubscriptionKey
        {
            get { return subscriptionKey; }
            set
            {
                subscriptionKey = value;
                RaisePropertyChanged("SubscriptionKey");
            }
        }

        /// <summary>
        /// Gets or sets the merchant serial number.
        /// </summary>
        public string MerchantSerialNumber
        {
            get { return merchantSerialNumber; }
            set
            {
                merchantSerialNumber = value;
                RaisePropertyChanged("MerchantSerialNumber");
            }
        }

        /// <summary>
        /// Gets or sets the Mobile Pay authentication model.
        /// </summary>
        public MP_AuthModel MobilePayAuth { get; set; }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event for the specified property.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        private void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers PropertyChanged is null, so without this check any set made
            // before a binding attaches would throw NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
