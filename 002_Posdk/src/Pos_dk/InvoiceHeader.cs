/*
 * Holds the text of an invoice header as bindable string properties: nine Output values, eight
 * size values, eight title values and one flag. Every setter stores the new value in its backing
 * field and then raises a property-changed notification through the Caliburn.Micro base class, so
 * bound views refresh. Output7 is the exception: setting it also searches the company's purchase
 * folder for files named after the value and sets IsIncludeFile from the result. That raises
 * IsIncludeFile's notification before Output7's. Nothing here validates or formats the values,
 * which callers assign directly.
 */
using Caliburn.Micro;
using System.IO;
namespace Pos_dk
{
    public class InvoiceHeader : PropertyChangedBase
    {
        /// <summary>
        /// Assigning through the Output1 setter rather than the field means a change notification
        /// for Output1 is raised during construction. Every other string property starts as null
        /// and IsIncludeFile as false.
        /// </summary>
        public InvoiceHeader()
        {
            Output1 = "Loading ...";
        }
        string _Output1;
        public virtual string Output1
        {
            get { return _Output1; }
            set
            {
                _Output1 = value;
                // The lambda lets the base class take the property name from the expression, so
                // renaming the property keeps the notified name in step. Every setter in the class
                // uses the same form.
                NotifyOfPropertyChange(() => Output1);
            }
        }
        string _Output2;
        public virtual string Output2
        {
            get { return _Output2; }
            set
            {
                _Output2 = value;
                NotifyOfPropertyChange(() => Output2);
            }
        }
        string _Output3;
        public virtual string Output3
        {
            get { return _Output3; }
            set
            {
                _Output3 = value;
                NotifyOfPropertyChange(() => Output3);
            }
        }
        string _Output4;
        public virtual string Output4
        {
            get { return _Output4; }
            set
            {
                _Output4 = value;
                NotifyOfPropertyChange(() => Output4);
            }
        }
        string _Output5;
        public virtual string Output5
        {
            get { return _Output5; }
            set
            {
                _Output5 = value;
                NotifyOfPropertyChange(() => Output5);
            }
        }
        string _Output6;
        public virtual string Output6
        {
            get { return _Output6; }
            set
            {
                _Output6 = value;
                NotifyOfPropertyChange(() => Output6);
            }
        }
        string _Output7;
        /// <summary>
        /// Unlike the other Output properties, this setter reads the file system through
        /// Helper.GlobalInfo.CompanyInfo.PurchaseFolder, so that path must be set before Output7 is
        /// assigned.
        /// </summary>
        public virtual string Output7
        {
            get { return _Output7; }
            set
            {
                _Output7 = value;
                // Searches only the top level of PurchaseFolder for names made of the value
                // followed by a dot and any extension. For value "1042", the pattern "1042.*"
                // matches "1042.pdf". Characters such as * or ? in the value act as wildcards too.
                // If GetFiles throws, for example on a missing folder, _Output7 has already
                // changed but no notification is raised.
                string[] filePath = Directory.GetFiles(Helper.GlobalInfo.CompanyInfo.PurchaseFolder, value + ".*");
                // IsIncludeFile is recomputed only here, so files added or removed later are not
                // reflected until Output7 is assigned again.
                IsIncludeFile = filePath.Length > 0;
                NotifyOfPropertyChange(() => Output7);
            }
        }
        string _Output8;
        public virtual string Output8
        {
            get { return _Output8; }
            set
            {
                _Output8 = value;
                NotifyOfPropertyChange(() => Output8);
            }
        }
        string _Output9;
        public virtual string Output9
        {
            get { return _Output9; }
            set
            {
                _Output9 = value;
                NotifyOfPropertyChange(() => Output9);
            }
        }
        /// <summary>
        /// The size and title properties only store the value and notify. Nothing in this class
        /// reads them.
        /// </summary>
        string _size1;
        public virtual string size1
        {
            get { return _size1; }
            set
            {
                _size1 = value;
                NotifyOfPropertyChange(() => size1);
            }
        }
        string _size2;
        public virtual string size2
        {
            get { return _size2; }
            set
            {
                _size2 = value;
                NotifyOfPropertyChange(() => size2);
            }
        }
        string _size3;
        public virtual string size3
        {
            get { return _size3; }
            set
            {
                _size3 = value;
                NotifyOfPropertyChange(() => size3);
            }
        }
        string _size4;
        public virtual string size4
        {
            get { return _size4; }
            set
            {
                _size4 = value;
                NotifyOfPropertyChange(() => size4);
            }
        }
        string _size5;
        public virtual string size5
        {
            get { return _size5; }
            set
            {
                _size5 = value;
                NotifyOfPropertyChange(() => size5);
            }
        }
        string _size6;
        public virtual string size6
        {
            get { return _size6; }
            set
            {
                _size6 = value;
                NotifyOfPropertyChange(() => size6);
            }
        }
        string _size7;
        public virtual string size7
        {
            get { return _size7; }
            set
            {
                _size7 = value;
                NotifyOfPropertyChange(() => size7);
            }
        }
        string _size8;
        public virtual string size8
        {
            get { return _size8; }
            set
            {
                _size8 = value;
                NotifyOfPropertyChange(() => size8);
            }
        }
        string _title1;
        public virtual string title1
        {
            get { return _title1; }
            set
            {
                _title1 = value;
                NotifyOfPropertyChange(() => title1);
            }
        }
        string _title2;
        public virtual string title2
        {
            get { return _title2; }
            set
            {
                _title2 = value;
                NotifyOfPropertyChange(() => title2);
            }
        }
        string _title3;
        public virtual string title3
        {
            get { return _title3; }
            set
            {
                _title3 = value;
                NotifyOfPropertyChange(() => title3);
            }
        }
        string _title4;
        public virtual string title4
        {
            get { return _title4; }
            set
            {
                _title4 = value;
                NotifyOfPropertyChange(() => title4);
            }
        }
        string _title5;
        public virtual string title5
        {
            get { return _title5; }
            set
            {
                _title5 = value;
                NotifyOfPropertyChange(() => title5);
            }
        }
        string _title6;
        public virtual string title6
        {
            get { return _title6; }
            set
            {
                _title6 = value;
                NotifyOfPropertyChange(() => title6);
            }
        }
        string _title7;
        public virtual string title7
        {
            get { return _title7; }
            set
            {
                _title7 = value;
                NotifyOfPropertyChange(() => title7);
            }
        }
        string _title8;
        public virtual string title8
        {
            get { return _title8; }
            set
            {
                _title8 = value;
                NotifyOfPropertyChange(() => title8);
            }
        }
        /// <summary>
        /// Set as a side effect of Output7. It is also publicly writable, but a direct write is
        /// overwritten at the next Output7 assignment.
        /// </summary>
        bool isIncludeFile;
        public bool IsIncludeFile
        {
            get { return isIncludeFile; }
            set { isIncludeFile = value; NotifyOfPropertyChange(() => IsIncludeFile); }
        }
    }
}
