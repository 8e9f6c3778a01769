/*
 * Attached properties that turn holding the mouse button on any UIElement into a command call.
 * Setting IsEnabled hooks the press handlers. A press starts a DispatcherTimer for that element,
 * kept in the private Timer property, and releasing the button or leaving the element stops it. If
 * the timer ticks first, it stops itself, sets WasLongPress and runs Command with
 * CommandParameter. Duration is read when each press starts, so a change only applies from the
 * next press.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Pos_dk.Helper
{
    /// <summary>
    /// Attached behaviour that runs Command (with CommandParameter) when the element is held down for
    /// Duration milliseconds. After a long press WasLongPress is true, so that a Click handler can skip the
    /// click that follows (GetSuppressClickAfterLongPress).
    /// </summary>
    public static class LongPressBehavior
    {
        /// <summary>
        /// Each change of this value runs OnIsEnabledChanged, which hooks the handlers on true and
        /// unhooks them on false.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached(
                "IsEnabled",
                typeof(bool),
                typeof(LongPressBehavior),
                new PropertyMetadata(false, OnIsEnabledChanged));

        /// <summary>
        /// Milliseconds of holding before the command runs; the default 1000 means the button must
        /// be held for one second.
        /// </summary>
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.RegisterAttached(
                "Duration",
                typeof(int),
                typeof(LongPressBehavior),
                new PropertyMetadata(1000));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached(
                "Command",
                typeof(ICommand),
                typeof(LongPressBehavior),
                new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached(
                "CommandParameter",
                typeof(object),
                typeof(LongPressBehavior),
                new PropertyMetadata(null));

        /// <summary>
        /// Set to false at the start of every press and to true when the timer fires, so after a
        /// short press it reads false.
        /// </summary>
        public static readonly DependencyProperty WasLongPressProperty =
            DependencyProperty.RegisterAttached(
                "WasLongPress",
                typeof(bool),
                typeof(LongPressBehavior),
                new PropertyMetadata(false));

        /// <summary>
        /// Holds the running timer of one element, so each element times its own press and
        /// StopTimer can find and stop it.
        /// </summary>
        private static readonly DependencyProperty TimerProperty =
            DependencyProperty.RegisterAttached(
                "Timer",
                typeof(DispatcherTimer),
                typeof(LongPressBehavior),
                new PropertyMetadata(null));

        public static void SetIsEnabled(DependencyObject element, bool value)
        {
            element.SetValue(IsEnabledProperty, value);
        }

        public static void SetDuration(DependencyObject element, int value)
        {
            element.SetValue(DurationProperty, value);
        }

        public static int GetDuration(DependencyObject element)
        {
            return (int)element.GetValue(DurationProperty);
        }

        public static void SetCommand(DependencyObject element, ICommand value)
        {
            element.SetValue(CommandProperty, value);
        }

        public static ICommand GetCommand(DependencyObject element)
        {
            return (ICommand)element.GetValue(CommandProperty);
        }

        public static void SetCommandParameter(DependencyObject element, object value)
        {
            element.SetValue(CommandParameterProperty, value);
        }

        public static object GetCommandParameter(DependencyObject element)
        {
            return element.GetValue(CommandParameterProperty);
        }

        // Nothing turns the suppression off, so the click after every long press is skipped.
        public static bool GetSuppressClickAfterLongPress(DependencyObject element)
        {
            return true;
        }

        public static void SetWasLongPress(DependencyObject element, bool value)
        {
            element.SetValue(WasLongPressProperty, value);
        }

        public static bool GetWasLongPress(DependencyObject element)
        {
            return (bool)element.GetValue(WasLongPressProperty);
        }

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement element))
                return;

            // Removing a handler that is not attached does nothing, so removing first means
            // setting true twice still leaves only one handler of each kind.
            element.PreviewMouseLeftButtonDown -= Element_PressStarted;
            element.PreviewMouseLeftButtonUp -= Element_PressEnded;
            // Leaving the element counts as releasing it, so dragging off the element cancels the
            // long press.
            element.MouseLeave -= Element_PressEnded;

            if ((bool)e.NewValue)
            {
                // Preview events tunnel to the element before its children or the control's own
                // handling, so a Button that marks the normal mouse-down event handled still
                // starts the timer.
                element.PreviewMouseLeftButtonDown += Element_PressStarted;
                element.PreviewMouseLeftButtonUp += Element_PressEnded;
                element.MouseLeave += Element_PressEnded;
            }
            else
            {
                // Without this a press already under way would still run the command after the
                // behaviour is turned off.
                StopTimer(element);
            }
        }

        private static void Element_PressStarted(object sender, MouseButtonEventArgs e)
        {
            var element = (UIElement)sender;
            // A flag left over from the last press is cleared and any timer that is still running
            // is stopped before a new one starts, so at most one timer runs per element.
            SetWasLongPress(element, false);
            StopTimer(element);

            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(GetDuration(element)) };
            timer.Tick += (s, args) =>
            {
                // A DispatcherTimer keeps ticking until stopped, so stopping it first makes each
                // press fire the command at most once.
                StopTimer(element);
                SetWasLongPress(element, true);

                ICommand command = GetCommand(element);
                object parameter = GetCommandParameter(element);
                // WasLongPress is already true here, so the following click is skipped even when
                // there is no command or it cannot run.
                if (command != null && command.CanExecute(parameter))
                {
                    command.Execute(parameter);
                }
            };
            element.SetValue(TimerProperty, timer);
            timer.Start();
        }

        private static void Element_PressEnded(object sender, MouseEventArgs e)
        {
            StopTimer((UIElement)sender);
        }

        private static void StopTimer(UIElement element)
        {
            // With no timer stored, for example after a tick or an earlier release, this does
            // nothing.
            if (element.GetValue(TimerProperty) is DispatcherTimer timer)
            {
                timer.Stop();
                element.ClearValue(TimerProperty);
            }
        }
    }
}
