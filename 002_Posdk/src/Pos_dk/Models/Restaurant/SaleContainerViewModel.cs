/*
 * Builds the restaurant menu option picker. The constructor groups the flat option rows into
 * container steps ordered by Queue and turns each row into an option that points back to its step.
 * It then loads each step's defaults and, when editing an order, overrides them with the modifiers
 * already chosen. The view either walks the steps one at a time through CurrentIndex, Next and
 * Back, or shows them all at once when IsAllContainersMode is on. Each option change refreshes its
 * step and re-raises CanFinish, the status texts and the WPF command re-query. Finish and Cancel
 * only raise RequestClose, with true or false.
 */
using Pos_dk.Helper;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Pos_dk.Models.Restaurant
{
    public class SaleContainerViewModel : ObservableObject
    {
        /// <summary>
        /// Filled once in the constructor; a step's index in this collection is the value
        /// CurrentIndex refers to.
        /// </summary>
        public ObservableCollection<ContainerStepViewModel> Steps { get; } = new ObservableCollection<ContainerStepViewModel>();

        private ContainerStepViewModel _currentStep;
        public ContainerStepViewModel CurrentStep
        {
            get => _currentStep;
            set => SetProperty(ref _currentStep, value);
        }

        /// <summary>
        /// Starts at 0 without running the setter. Assigning the value it already holds does
        /// nothing, because SetProperty returns false.
        /// </summary>
        private int _currentIndex;
        public int CurrentIndex
        {
            get => _currentIndex;
            set
            {
                if (SetProperty(ref _currentIndex, value))
                {
                    // ElementAtOrDefault gives null for an index outside Steps instead of
                    // throwing.
                    CurrentStep = Steps.ElementAtOrDefault(_currentIndex);

                    UpdateStepStates();

                    OnPropertyChanged(nameof(IsFirstStep));
                    OnPropertyChanged(nameof(IsLastStep));
                    OnPropertyChanged(nameof(StepTitle));
                    OnPropertyChanged(nameof(CanFinish));

                    RefreshCommands();
                }
            }
        }

        public bool IsFirstStep => CurrentIndex == 0;
        /// <summary>
        /// With no steps, Count - 1 is -1, so this is false at index 0; NextCommand therefore also
        /// checks that CurrentStep is not null.
        /// </summary>
        public bool IsLastStep => CurrentIndex == Steps.Count - 1;

        /// <summary>
        /// Example: a current step with Queue 2 and Name Sides gives "2. Sides". In all-containers
        /// mode the fixed text replaces it.
        /// </summary>
        public string StepTitle =>
            IsAllContainersMode
                ? "Select all options"
                : CurrentStep != null
                    ? $"{CurrentStep.Queue}. {CurrentStep.Name}"
                    : "";

        /// <summary>
        /// True when every step passes StepIsSatisfied. With no steps, All returns true, so an
        /// empty menu can finish at once.
        /// </summary>
        public bool CanFinish =>
            Steps.All(step => StepIsSatisfied(step));

        /// <summary>
        /// Raised with true by FinishCommand and with false by CancelCommand; the handler decides
        /// what happens next.
        /// </summary>
        public event System.EventHandler<bool?> RequestClose;

        #region Icommands
        public RelayCommand ToggleOptionCommand { get; }
        public RelayCommand NextCommand { get; }
        public RelayCommand BackCommand { get; }
        public RelayCommand FinishCommand { get; }
        public RelayCommand CancelCommand { get; }
        public RelayCommand GoToStepCommand { get; }
        public RelayCommand ToggleOptionFromStepCommand { get; }
        public RelayCommand IncreaseOptionQuantityCommand { get; }
        public RelayCommand DecreaseOptionQuantityCommand { get; }
        #endregion


        // true = select all options in one screen (no wizard flow)


        private bool _isAllContainersMode = GlobalInfo.CompanyInfo.Computer.IsExpandContainers;
        /// <summary>
        /// The field takes the computer's IsExpandContainers setting when the object is built and
        /// raises nothing then. Later changes re-raise the three visibility properties and the
        /// command states.
        /// </summary>
        public bool IsAllContainersMode
        {
            get => _isAllContainersMode;
            set
            {
                if (SetProperty(ref _isAllContainersMode, value))
                {
                    OnPropertyChanged(nameof(WizardModeVisibility));
                    OnPropertyChanged(nameof(AllModeVisibility));
                    OnPropertyChanged(nameof(ShowNavigationButtons));
                    RefreshCommands();
                }
            }
        }

        public Visibility WizardModeVisibility =>
            IsAllContainersMode ? Visibility.Collapsed : Visibility.Visible;

        public Visibility AllModeVisibility =>
            IsAllContainersMode ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Same rule as WizardModeVisibility: the navigation buttons show only in the step-by-step
        /// flow.
        /// </summary>
        public Visibility ShowNavigationButtons =>
            IsAllContainersMode ? Visibility.Collapsed : Visibility.Visible;

        public SaleContainerViewModel(
            IEnumerable<ItemOptionRowModel> rows,
            IEnumerable<View.HelperView.Restaurant.OrderItemModifierCopy> existingModifiers = null)
        {
            // Rows are grouped on all seven step settings, not on ContainerId alone, so two rows
            // of one container that differ in, say, MaxValue become two steps. OrderBy is stable,
            // so groups with the same Queue keep the order in which they first appear in rows.
            foreach (var group in rows
                .GroupBy(r => new
                {
                    r.ContainerId,
                    r.Queue,
                    r.ContainerName,
                    r.IsMandatory,
                    r.MinValue,
                    r.MaxValue,
                    r.IsMultiSelect
                })
                .OrderBy(g => g.Key.Queue))
            {
                var step = new ContainerStepViewModel
                {
                    ContainerId = group.Key.ContainerId,
                    Queue = group.Key.Queue,
                    Name = group.Key.ContainerName,
                    IsMandatory = group.Key.IsMandatory,
                    MinValue = group.Key.MinValue,
                    MaxValue = group.Key.MaxValue,
                    IsMultiSelect = group.Key.IsMultiSelect
                };

                foreach (var o in group)
                {
                    var option = new OptionChoiceViewModel
                    {
                        ItemId = o.ItemId,
                        ItemName = o.ItemName,
                        Price = o.Price,
                        UnitId = o.UnitId,
                        GroupId = o.GroupId,
                        IsDefault = o.IsDefault,
                        TaxId = o.TaxId,
                        ItemNumber = o.ItemNumber,
                        TaxPercent = o.TaxPercent,
                        ContainerId = o.ContainerId,
                        ContainerName = o.ContainerName,
                        IsMandatory = o.IsMandatory,
                        Queue = o.Queue,
                        ParentStep = step
                    };

                    // Any property change on the option, IsSelected or Quantity, refreshes its
                    // step, CanFinish and the command states. A change made straight through a
                    // binding therefore updates the view as well.
                    option.PropertyChanged += (_, __) =>
                    {
                        step.Refresh();
                        OnPropertyChanged(nameof(CanFinish));
                        RefreshCommands();
                    };

                    step.Options.Add(option);
                }

                // Defaults load before the restore below, so when existing modifiers are passed in
                // they decide the selection instead of the defaults.
                step.LoadDefaults();

                // ── Restore previously selected modifiers (edit/resume order flow) ────
                if (existingModifiers != null)
                {
                    // Matching uses ItemId only, against the whole modifier list. An option that
                    // is missing from it, or present but not IsAdded, ends up unselected even if
                    // it was a default. Quantity is copied only when it is above 0; otherwise the
                    // option keeps its earlier quantity.
                    foreach (var stepOption in step.Options)
                    {
                        var existing = existingModifiers
                            .FirstOrDefault(m => m.ItemId == stepOption.ItemId);

                        bool wasAdded = existing != null && existing.IsAdded;

                        stepOption.IsSelected = wasAdded;

                        if (wasAdded && existing.Quantity > 0)
                            stepOption.Quantity = existing.Quantity;
                    }
                }

                Steps.Add(step);
            }

            // Needed because CurrentIndex is already 0, so its setter would not run; CurrentStep
            // is null when rows was empty.
            CurrentStep = Steps.FirstOrDefault();
            UpdateStepStates();

            // Acts on CurrentStep rather than on option.ParentStep, which suits the view that
            // shows one step at a time.
            ToggleOptionCommand = new RelayCommand(p =>
            {
                if (p is OptionChoiceViewModel option && CurrentStep != null)
                {
                    CurrentStep.ToggleOption(option);
                    OnPropertyChanged(nameof(CanFinish));
                    RefreshCommands();
                }
            });


            // The action repeats the can-execute check, so a direct Execute call still cannot move
            // past the last step.
            NextCommand = new RelayCommand(
            _ =>
            {
                if (!IsLastStep)
                    CurrentIndex++;
            },
            _ => CurrentStep != null && !IsLastStep);

            BackCommand = new RelayCommand(
                _ =>
                {
                    if (!IsFirstStep)
                        CurrentIndex--;
                },
                _ => !IsFirstStep);



            // Enabled only while CanFinish holds; it raises RequestClose and leaves the selection
            // as it is.
            FinishCommand = new RelayCommand(_ =>
            {
                RequestClose?.Invoke(this, true);
            },
                _ => CanFinish);

            CancelCommand = new RelayCommand(_ =>
            {
                RequestClose?.Invoke(this, false);
            });

            GoToStepCommand = new RelayCommand(p =>
            {
                if (p is ContainerStepViewModel step)
                {
                    var index = Steps.IndexOf(step);
                    if (index >= 0) CurrentIndex = index; // triggers all step-state + toolbar refreshes
                }
            });


            // Uses the option's own ParentStep, so an option from any step can be toggled while
            // all steps are on screen.
            ToggleOptionFromStepCommand = new RelayCommand(p =>
                {
                    if (p is OptionChoiceViewModel option && option.ParentStep != null)
                    {
                        option.ParentStep.ToggleOption(option);
                        OnPropertyChanged(nameof(CanFinish));
                        RefreshCommands();
                    }
                });

            // Caps the sum of Quantity over the step's selected options at MaxValue; a MaxValue of
            // 0 or less means no cap. Example: MaxValue 3 with selected quantities 2 and 1 gives a
            // total of 3, so the click is ignored. Quantity++ also fires the option's
            // PropertyChanged handler, which re-raises CanFinish.
            IncreaseOptionQuantityCommand = new RelayCommand(p =>
            {
                if (!(p is OptionChoiceViewModel option))
                    return;

                var step = option.ParentStep;

                if (step == null)
                    return;

                int selectedTotal =
                    step.Options
                        .Where(x => x.IsSelected)
                        .Sum(x => x.Quantity);

                if (step.MaxValue > 0 && selectedTotal >= step.MaxValue)
                    return;

                option.Quantity++;

                step.Refresh();

                RefreshCommands();
            });


            // A quantity of 0 is left alone. Going from 1 to 0 also unselects the option, so it
            // stops counting toward its step.
            DecreaseOptionQuantityCommand = new RelayCommand(p =>
            {
                if (p is OptionChoiceViewModel option && option.Quantity > 0)
                {
                    option.Quantity--;

                    if (option.Quantity == 0)
                        option.IsSelected = false;

                    option.ParentStep?.Refresh();

                    OnPropertyChanged(nameof(CanFinish));
                    RefreshCommands();
                }
            });
            // Publishes the finish state and the command states for the selection as restored
            // above.
            OnPropertyChanged(nameof(CanFinish));
            RefreshCommands();

        }

        /// <summary>
        /// Sums Quantity rather than counting selected options, so one option picked three times
        /// counts as 3.
        /// </summary>
        private int GetSelectedQuantity(ContainerStepViewModel step)
        {
            return step.Options
                .Where(x => x.IsSelected)
                .Sum(x => x.Quantity);
        }
        private bool StepIsSatisfiedOld(ContainerStepViewModel step)
        {
            var selectedTotal = step.Options
                .Count(x => x.IsSelected);

            if (!step.IsMandatory && selectedTotal == 0)
                return true;

            if (selectedTotal < step.MinValue)
                return false;

            if (step.MaxValue > 0 && selectedTotal > step.MaxValue)
                return false;

            return true;
        }

        private bool CanIncreaseOptionQuantity(OptionChoiceViewModel option)
        {
            var step = option.ParentStep;

            if (step == null)
                return false;

            if (step.MaxValue <= 0)
                return true;

            int totalSelected = GetSelectedQuantity(step);

            return totalSelected < step.MaxValue;
        }


        /// <summary>
        /// The rules apply in order: an optional step with nothing chosen passes; otherwise the
        /// total must reach MinValue and, when MaxValue is above 0, must not exceed it. Example:
        /// mandatory, MinValue 1, MaxValue 2, quantities 2 and 1 total 3 and fail. Optional with
        /// MinValue 2 passes at a total of 0 and fails at 1. A selected option whose Quantity is 0
        /// adds nothing.
        /// </summary>
        private bool StepIsSatisfied(ContainerStepViewModel step)
        {
            int selectedTotal = GetSelectedQuantity(step);

            if (!step.IsMandatory && selectedTotal == 0)
                return true;

            if (selectedTotal < step.MinValue)
                return false;

            if (step.MaxValue > 0 && selectedTotal > step.MaxValue)
                return false;

            return true;
        }


        /// <summary>
        /// Builds a new list on each read, ordered by step and then by option.
        /// </summary>
        public System.Collections.Generic.List<OptionChoiceViewModel> SelectedOptions =>
            Steps
            .SelectMany(x => x.Options)
            .Where(o => o.IsSelected)
            .ToList();

        public string StatusText => CurrentStep?.StatusText;

        /// <summary>
        /// Example: unmet steps named Drink and Side give "Missing: Drink, Side".
        /// </summary>
        public string FinishStatusText
        {
            get
            {
                var unsatisfied = Steps
                    .Where(s => !StepIsSatisfied(s))
                    .Select(s => s.Name)
                    .ToList();

                if (unsatisfied.Count == 0)
                    return "Ready to finish";

                return "Missing: " + string.Join(", ", unsatisfied);
            }
        }

        /// <summary>
        /// Marks only the step at CurrentIndex as current; an index past the end leaves every step
        /// unmarked.
        /// </summary>
        void UpdateStepStates()
        {
            for (int i = 0; i < Steps.Count; i++)
                Steps[i].IsCurrent = (i == CurrentIndex);
        }
        /// <summary>
        /// InvalidateRequerySuggested makes WPF ask each command's can-execute test again, which is
        /// what enables or disables Next, Back and Finish.
        /// </summary>
        private void RefreshCommands()
        {
            OnPropertyChanged(nameof(StatusText));
            OnPropertyChanged(nameof(FinishStatusText));
            OnPropertyChanged(nameof(CanFinish));
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        private bool CanSelectOption(OptionChoiceViewModel option)
        {
            ContainerStepViewModel step = option.ParentStep;

            if (step == null)
                return false;

            if (option.IsSelected)
                return true;

            if (step.MaxValue <= 0)
                return true;

            return GetSelectedQuantity(step)
                   < step.MaxValue;
        }
    }
}
