/*
 * Holds one user's account data, rights, language choices and a set of per-menu access flags for
 * binding to the UI. Only the menu flags raise PropertyChanged. Every other property is a plain
 * auto-property, so a bound view does not see later changes to them. Each flag setter stores its
 * value and then raises the event with its own property name.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Pos_dk.Models
{
    public class UserListClass : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Raises PropertyChanged with the given name. The null check skips the call when nothing
        /// has subscribed, which is the state until a binding attaches.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public string Brugenavn { get; set; }
        public string Fuldnavn { get; set; }
        public int Id { get; set; }
        public string Password { get; set; }
        public string Rettighed { get; set; }
        /// <summary>
        /// Nothing here ties rettighedId to Rettighed or to a key in rettighedDic, so a caller that
        /// changes one must update the others itself to keep them in agreement.
        /// </summary>
        public int rettighedId { get; set; }
        /// <summary>
        /// Nothing here creates this dictionary, so it stays null until assigned and readers must
        /// check before use.
        /// </summary>
        public Dictionary<int,string> rettighedDic { get; set; }
        public string Sprog { get; set; }
        public int SprogId { get; set; }
        /// <summary>
        /// Dato is stored as text, so any parsing or formatting as a date happens outside this
        /// class.
        /// </summary>
        public string Dato { get; set; }
        /// <summary>
        /// Languages starts as null, not as an empty list, because no initializer or constructor
        /// creates it.
        /// </summary>
        public List<LanguageModel> Languages { get; set; }

        /// <summary>
        /// Every menu flag follows the same pattern: a private field that defaults to false, and a
        /// setter that raises PropertyChanged with the exact property name on every assignment,
        /// even when the value is unchanged. The name string must match the property name exactly,
        /// or bindings keyed on it will not refresh.
        /// </summary>
        private bool _menu1_1;
        public bool menu1_1
        {
            get { return _menu1_1; }
            set 
            { 
                _menu1_1 = value;
                OnPropertyChanged("menu1_1");
            }
        }

        private bool _menu2_1;
        public bool menu2_1
        {
            get { return _menu2_1; }
            set
            {
                _menu2_1 = value;
                OnPropertyChanged("menu2_1");
            }
        }

        private bool _menu3_1;
        public bool menu3_1
        {
            get { return _menu3_1; }
            set
            {
                _menu3_1 = value;
                OnPropertyChanged("menu3_1");
            }
        }

        /// <summary>
        /// menu3_2 is the only flag with a second index. It is set independently of menu3_1, and
        /// nothing here makes one imply the other.
        /// </summary>
        private bool _menu3_2;
        public bool menu3_2
        {
            get { return _menu3_2; }
            set
            {
                _menu3_2 = value;
                OnPropertyChanged("menu3_2");
            }
        }

        private bool _menu4_1;
        public bool menu4_1
        {
            get { return _menu4_1; }
            set
            {
                _menu4_1 = value;
                OnPropertyChanged("menu4_1");
            }
        }

        private bool _menu5_1;
        public bool menu5_1
        {
            get { return _menu5_1; }
            set
            {
                _menu5_1 = value;
                OnPropertyChanged("menu5_1");
            }
        }

        private bool _menu6_1;
        public bool menu6_1
        {
            get { return _menu6_1; }
            set
            {
                _menu6_1 = value;
                OnPropertyChanged("menu6_1");
            }
        }

        private bool _menu7_1;
        public bool menu7_1
        {
            get { return _menu7_1; }
            set
            {
                _menu7_1 = value;
                OnPropertyChanged("menu7_1");
            }
        }

        private bool _menu8_1;
        public bool menu8_1
        {
            get { return _menu8_1; }
            set
            {
                _menu8_1 = value;
                OnPropertyChanged("menu8_1");
            }
        }

        private bool _menu9_1;
        public bool menu9_1
        {
            get { return _menu9_1; }
            set
            {
                _menu9_1 = value;
                OnPropertyChanged("menu9_1");
            }
        }

        private bool _menu10_1;
        public bool menu10_1
        {
            get { return _menu10_1; }
            set
            {
                _menu10_1 = value;
                OnPropertyChanged("menu10_1");
            }
        }

        private bool _menu11_1;
        public bool menu11_1
        {
            get { return _menu11_1; }
            set
            {
                _menu11_1 = value;
                OnPropertyChanged("menu11_1");
            }
        }

        private bool _menu12_1;
        public bool menu12_1
        {
            get { return _menu12_1; }
            set
            {
                _menu12_1 = value;
                OnPropertyChanged("menu12_1");
            }
        }

        private bool _menu13_1;
        public bool menu13_1
        {
            get { return _menu13_1; }
            set
            {
                _menu13_1 = value;
                OnPropertyChanged("menu13_1");
            }
        }

        private bool _menu14_1;
        public bool menu14_1
        {
            get { return _menu14_1; }
            set
            {
                _menu14_1 = value;
                OnPropertyChanged("menu14_1");
            }
        }

        private bool _menu15_1;
        public bool menu15_1
        {
            get { return _menu15_1; }
            set
            {
                _menu15_1 = value;
                OnPropertyChanged("menu15_1");
            }
        }

        private bool _menu16_1;
        public bool menu16_1
        {
            get { return _menu16_1; }
            set
            {
                _menu16_1 = value;
                OnPropertyChanged("menu16_1");
            }
        }

        private bool _menu17_1;
        public bool menu17_1
        {
            get { return _menu17_1; }
            set
            {
                _menu17_1 = value;
                OnPropertyChanged("menu17_1");
            }
        }

        private bool _menu18_1;
        public bool menu18_1
        {
            get { return _menu18_1; }
            set
            {
                _menu18_1 = value;
                OnPropertyChanged("menu18_1");
            }
        }

        /// <summary>
        /// A new flag needs the same field-plus-property shape, with its own name passed to
        /// OnPropertyChanged, or views bound to it will read it only once.
        /// </summary>
        private bool _menu19_1;
        public bool menu19_1
        {
            get { return _menu19_1; }
            set
            {
                _menu19_1 = value;
                OnPropertyChanged("menu19_1");
            }
        }
    }
}
