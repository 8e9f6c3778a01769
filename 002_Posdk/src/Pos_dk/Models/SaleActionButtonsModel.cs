/*
 * Bindable settings for one sale action button on a computer: name, queue position, visibility and
 * comment. Each main property raises PropertyChanged on every set. Clone makes a working copy, and
 * HasChanges compares the current values against OriginalCopy to report whether the compared
 * fields differ.
 */
using System.ComponentModel;

namespace Pos_dk.Models
{
    public class SaleActionButtonsModel : INotifyPropertyChanged
    {
        private int _id;
        private int _computerId;
        private string _name;
        private int _queue;
        private bool _show;
        private string _comment;

        public int Id
        {
            get => _id;
            set { _id = value; OnPropertyChanged(nameof(Id)); }
        }

        public int ComputerId
        {
            get => _computerId;
            set { _computerId = value; OnPropertyChanged(nameof(ComputerId)); }
        }

        public string Name
        {
            get => _name;
            set { _name = value; OnPropertyChanged(nameof(Name)); }
        }

        public int Queue
        {
            get => _queue;
            set { _queue = value; OnPropertyChanged(nameof(Queue)); }
        }

        public bool Show
        {
            get => _show;
            set { _show = value; OnPropertyChanged(nameof(Show)); }
        }

        public string Comment
        {
            get => _comment;
            set { _comment = value; OnPropertyChanged(nameof(Comment)); }
        }

        /// <summary>
        /// IsNew and OriginalCopy are plain properties that never notify.
        /// </summary>
        public bool IsNew { get; set; } = false;
        public SaleActionButtonsModel? OriginalCopy { get; set; }

        /// <summary>
        /// Copies the six bound properties and IsNew but not OriginalCopy. The clone's HasChanges
        /// therefore returns true until its OriginalCopy is set.
        /// </summary>
        public SaleActionButtonsModel Clone()
        {

            return new SaleActionButtonsModel
            {
                Id = Id,
                ComputerId = ComputerId,
                Name = Name,
                Queue = Queue,
                Show = Show,
                Comment = Comment,
                IsNew = IsNew
            };
        }

        public bool HasChanges()
        {
            // With no baseline to compare against, the item counts as changed.
            if (OriginalCopy == null)
                return true;

            // Only Name, Queue and Show are compared, and null and empty names count as equal. An
            // edit to Id, ComputerId or Comment alone returns false.
            return (Name ?? string.Empty) != (OriginalCopy.Name ?? string.Empty)
                || Queue != OriginalCopy.Queue
                || Show != OriginalCopy.Show;
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
