/*
 * Represents one option group (a container step) while an item is being ordered. It keeps a set of
 * OptionChoiceViewModel choices and enforces the group's mandatory, minimum and maximum rules as
 * options are toggled. It derives display state from the current selection: validity, border and
 * background brushes, status text and visibility flags. Because these derived values have no
 * backing fields, ToggleOption and LoadDefaults end by calling Refresh, which tells bindings they
 * changed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace Pos_dk.Models.Restaurant
{
    public class ContainerStepViewModel : ObservableObject, INotifyPropertyChanged
    {
        public string ContainerName { get; set; } = "";

        public string ItemName { get; set; } = "";


        public string Name { get; set; } = "";

        public ObservableCollection<OptionChoiceViewModel> Options { get; set; } = new();

        public int ContainerId { get; set; }

        public int Queue { get; set; }

        public int ItemId { get; set; }

        public bool IsDefault { get; set; }
        /// <summary>
        /// The selection rules below read IsMandatory, not IsManditory.
        /// </summary>
        public bool IsManditory { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public bool IsMultiSelect { get; set; }
        public decimal Price { get; set; }
        public int UnitId { get; set; }
        public int GroupId { get; set; }
        public int TaxId { get; set; }
        public int ItemNumber { get; set; }
        public decimal TaxPercent { get; set; }

        public bool IsMandatory { get; set; }
        /// <summary>
        /// MaxValue 0 means no upper limit. For example, with mandatory, min 1 and max 2, counts of
        /// 0 and 3 fail and counts of 1 and 2 pass. An optional step with nothing selected always
        /// passes.
        /// </summary>
        public bool IsSatisfied
        {
            get
            {
                var count = SelectedCount;

                // Optional step with no selection = valid
                if (!IsMandatory && count == 0)
                    return true;

                // Check minimum
                if (count < MinValue)
                    return false;

                // Check maximum
                if (MaxValue > 0 && count > MaxValue)
                    return false;

                return true;
            }
        }


        private bool _isCurrent;

        public bool IsCurrent
        {
            get => _isCurrent;
            set
            {
                if (SetProperty(ref _isCurrent, value))
                    OnPropertyChanged(nameof(StepBackgroundBrush));
            }
        }
        /// <summary>
        /// Counts quantities, not options: one selected option with quantity 2 counts as 2 against
        /// MinValue and MaxValue.
        /// </summary>
        public int SelectedCount => Options.Where(x => x.IsSelected).Sum(x => x.Quantity);
        /// <summary>
        /// Applies the same rules as IsSatisfied; both are raised by Refresh.
        /// </summary>
        public bool IsValidSelection
        {
            get
            {
                int count = SelectedCount;

                if (!IsMandatory && count == 0)
                    return true;

                if (count < MinValue)
                    return false;

                if (MaxValue > 0 && count > MaxValue)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// A quantity of 0 is raised to 1 first, so the clicked option counts once it is selected.
        /// </summary>
        public void ToggleOption(OptionChoiceViewModel clickedOption)
        {
            if (clickedOption.Quantity == 0) clickedOption.Quantity = 1;
            // SINGLE SELECT
            if (MaxValue <= 1)
            {
                // Deselect current selection
                if (clickedOption.IsSelected)
                {
                    // Don't allow deselection of mandatory group
                    if (IsMandatory && SelectedCount <= MinValue)
                    {
                        clickedOption.RefreshIsSelected();
                        this.Refresh();
                        return;
                    }
                    else
                    {
                        clickedOption.IsSelected = false;
                        this.Refresh();
                        return;
                    }

                }

                // Select one
                foreach (var option in Options)
                    option.IsSelected = option == clickedOption;
                this.Refresh();
            }
            // MULTI SELECT
            else
            {
                if (clickedOption.IsSelected)
                {
                    if (IsMandatory && SelectedCount <= MinValue)
                    {
                        clickedOption.RefreshIsSelected();
                        this.Refresh();
                        return;
                    }
                    else
                        clickedOption.IsSelected = false;
                }
                else
                {
                    // Selecting is refused once the selected quantity reaches MaxValue. For
                    // example, with max 3 and quantities adding up to 3, a fourth click is
                    // rejected.
                    if (MaxValue > 0 && SelectedCount >= MaxValue)
                    {
                        clickedOption.RefreshIsSelected();
                        this.Refresh();
                        return;
                    }
                    clickedOption.IsSelected = true;
                }
                this.Refresh();
            }
        }

        public IEnumerable<OptionChoiceViewModel> SelectedOptions =>
            Options.Where(x => x.IsSelected);

        public bool HasSelection =>
            SelectedOptions.Any();

        public Visibility ShowSelectedTags =>
            HasSelection ? Visibility.Visible : Visibility.Collapsed;

        public Visibility ShowNoSelectionText =>
            HasSelection ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Changes with IsCurrent, so that setter raises this property as well as Refresh.
        /// </summary>
        public Brush StepBackgroundBrush =>
            IsCurrent
                ? new SolidColorBrush((Color)ColorConverter
                    .ConvertFromString("#E8F5E9")!)
                : Brushes.White;

        public Brush StepBorderBrush
        {
            get
            {
                if (this.IsSatisfied)
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#16A34A")!); // Green

                // The gray branch is reached only by an optional step whose count falls outside
                // the min/max range.
                if (this.IsMandatory && !this.IsSatisfied)
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DC2626")!); // Red

                return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9CA3AF")!); // Gray
            }
        }
        public Thickness StepBorderThickness
        {
            get
            {
                if (this.IsSatisfied)
                    return new Thickness(3); // bold green

                if (this.IsMandatory && !this.IsSatisfied)
                    return new Thickness(3); // bold red

                return new Thickness(2); // optional
            }
        }
        public string StatusText
        {
            get
            {
                // For example, a mandatory step that is satisfied shows "Done" if it is single
                // select and "Selected" otherwise. An optional step with nothing chosen shows
                // "Optional".
                if (IsMandatory && !IsSatisfied)
                    return "Required";

                if (!HasSelection)
                    return IsMandatory ? "Required" : "Optional";

                return MaxValue <= 1
                    ? "Done"
                    : "Selected";
            }
        }

        /// <summary>
        /// Selects the options marked IsDefault and gives them a quantity of at least 1. In a
        /// single-select step only the first default in list order stays selected.
        /// </summary>
        public void LoadDefaults()
        {
            foreach (var option in Options)
            {
                option.IsSelected = option.IsDefault;
                if (option.IsDefault && option.Quantity == 0) option.Quantity = 1;
            }

            // Safety: single-select should keep only one selected
            if (MaxValue <= 1)
            {
                var selected = Options.FirstOrDefault(x => x.IsSelected);

                if (selected != null)
                {
                    foreach (var option in Options)
                        option.IsSelected = option == selected;
                }
            }
            this.Refresh();
        }

        /// <summary>
        /// Every computed property used in bindings is listed here. A new derived property must be
        /// added to this list or its binding will not update.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged(nameof(StepBackgroundBrush));
            OnPropertyChanged(nameof(StepBorderBrush));
            OnPropertyChanged(nameof(StepBorderThickness));
            OnPropertyChanged(nameof(SelectedCount));
            OnPropertyChanged(nameof(IsValidSelection));
            OnPropertyChanged(nameof(HasSelection));
            OnPropertyChanged(nameof(IsSatisfied));
            OnPropertyChanged(nameof(StatusText));
            OnPropertyChanged(nameof(SelectedOptions));
            OnPropertyChanged(nameof(ShowSelectedTags));
            OnPropertyChanged(nameof(ShowNoSelectionText));
        }
    }
}
