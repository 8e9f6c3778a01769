/*
 * A bindable stock line that holds an item's ids, model number, count, description and two prices
 * as text. Each setter compares with the stored value first, so only a real change is stored and
 * announced through PropertyChanged. Setting the same value again does nothing.
 */
namespace Pos_dk.Models
{
    public class Vare : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The int fields start at 0 and the string fields at null, so a new instance reads as an
        /// empty line until it is filled.
        /// </summary>
        int _LineId = 0;
        int _VareId = 0;
        string _Modelnr;
        int _Antal = 0;
        string _Beskrivelse;
        string _KobsPris;
        /// <summary>
        /// Both prices are kept as strings, so no arithmetic or number format is applied here and
        /// callers must parse and format them.
        /// </summary>
        string _SalgsPris;

        public int LineId
        {
            get
            {
                return _LineId;
            }
            set
            {
                if (_LineId != value)
                {
                    _LineId = value;
                    RaisePropertyChanged("LineId");
                }
            }
        }
        public int VareId
        {
            get
            {
                return _VareId;
            }
            set
            {
                if (_VareId != value)
                {
                    _VareId = value;
                    RaisePropertyChanged("VareId");
                }
            }
        }
        public string Modelnr
        {
            get
            {
                return _Modelnr;
            }
            set
            {
                // String comparison here is by value, so assigning an equal string raises no
                // event. Going from null to an empty string still counts as a change.
                if (_Modelnr != value)
                {
                    _Modelnr = value;
                    RaisePropertyChanged("Modelnr");
                }
            }
        }
        /// <summary>
        /// Antal accepts any int, including zero and negatives, because no range is enforced.
        /// </summary>
        public int Antal
        {
            get
            {
                return _Antal;
            }
            set
            {
                if (_Antal != value)
                {
                    _Antal = value;
                    RaisePropertyChanged("Antal");
                }
            }
        }
        public string Beskrivelse
        {
            get
            {
                return _Beskrivelse;
            }
            set
            {
                if (_Beskrivelse != value)
                {
                    _Beskrivelse = value;
                    RaisePropertyChanged("Beskrivelse");
                }
            }
        }
        public string KobsPris
        {
            get
            {
                return _KobsPris;
            }
            set
            {
                if (_KobsPris != value)
                {
                    _KobsPris = value;
                    RaisePropertyChanged("KobsPris");
                }
            }
        }
        public string SalgsPris
        {
            get
            {
                return _SalgsPris;
            }
            set
            {
                if (_SalgsPris != value)
                {
                    _SalgsPris = value;
                    RaisePropertyChanged("SalgsPris");
                }
            }
        }


        #region INotifyPropertyChanged Members
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a subscriber exists; otherwise the change is stored silently.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion


    }
}
