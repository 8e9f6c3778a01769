/*
 * Holds one menu entry for a user: the menu name, display text and icon, plus two parallel sets of
 * five flags for the tabs of that entry. Every setter stores the value and raises PropertyChanged
 * for the matching property without an equality check. Assigning the same value again therefore
 * still refreshes bound controls.
 */
using System.ComponentModel;

namespace Pos_dk.Models
{
    public  class UserRightModel : INotifyPropertyChanged
    {
        int userId;
        public int UserId
        {
            get => userId;
            set
            {
                userId = value;
                RaisePropertyChanged("UserId");
            }
        }

        string menuName;
        public string MenuName
        {
            get => menuName;
            set
            {
                menuName = value;
                RaisePropertyChanged("MenuName");
            }
        }

        /// <summary>
        /// This backing field is public, so writing it directly changes the value without any
        /// PropertyChanged notification. Bound views only see changes made through DisplayName.
        /// </summary>
        public string displayName;
        public string DisplayName
        {
            get => displayName;
            set
            {
                displayName = value;
                RaisePropertyChanged("DisplayName");
            }
        }


        string icon;
        public string Icon
        {
            get => icon;
            set
            {
                icon = value;
                RaisePropertyChanged("Icon");
            }
        }

        /// <summary>
        /// Tab1 to Tab5 and IsEnableTab1 to IsEnableTab5 are independent, and no setter here
        /// changes the other set. Any link between a tab flag and its enable flag has to be kept by
        /// the code that sets them.
        /// </summary>
        bool tab1;
        public bool Tab1
        {
            get => tab1;
            set
            {
                tab1 = value;
                RaisePropertyChanged("Tab1");
            }
        }

        bool tab2;
        public bool Tab2
        {
            get => tab2;
            set
            {
                tab2 = value;
                RaisePropertyChanged("Tab2");
            }
        }

        bool tab3;
        public bool Tab3
        {
            get => tab3;
            set
            {
                tab3 = value;
                RaisePropertyChanged("Tab3");
            }
        }

        bool tab4;
        public bool Tab4
        {
            get => tab4;
            set
            {
                tab4 = value;
                RaisePropertyChanged("Tab4");
            }
        }

        bool tab5;
        public bool Tab5
        {
            get => tab5;
            set
            {
                tab5 = value;
                RaisePropertyChanged("Tab5");
            }
        }

        bool isEnableTab1;
        public bool IsEnableTab1
        {
            get => isEnableTab1;
            set
            {
                isEnableTab1 = value;
                RaisePropertyChanged("IsEnableTab1");
            }
        }

        bool isEnableTab2;
        public bool IsEnableTab2
        {
            get => isEnableTab2;
            set
            {
                isEnableTab2 = value;
                RaisePropertyChanged("IsEnableTab2");
            }
        }

        bool isEnableTab3;
        public bool IsEnableTab3
        {
            get => isEnableTab3;
            set
            {
                isEnableTab3 = value;
                RaisePropertyChanged("IsEnableTab3");
            }
        }

        bool isEnableTab4;
        public bool IsEnableTab4
        {
            get => isEnableTab4;
            set
            {
                isEnableTab4 = value;
                RaisePropertyChanged("IsEnableTab4");
            }
        }

        bool isEnableTab5;
        public bool IsEnableTab5
        {
            get => isEnableTab5;
            set
            {
                isEnableTab5 = value;
                RaisePropertyChanged("IsEnableTab5");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a handler is attached. Without subscribers, the setters just
        /// store the value.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
