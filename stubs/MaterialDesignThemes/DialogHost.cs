// Stand-in for MaterialDesignThemes' DialogHost (Material Design in XAML), which no package registry here
// serves. Shows its Content; while IsOpen it lays DialogContent over it on a dimmed layer (look in
// Controls.xaml). CloseDialogCommand, routed up from inside the dialog, closes it; the static Show opens
// a given content in the loaded host whose Identifier matches and completes with the close parameter.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    public class DialogHost : ContentControl
    {
        private static readonly List<DialogHost> LoadedInstances = new List<DialogHost>();

        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand(nameof(CloseDialogCommand), typeof(DialogHost));

        private TaskCompletionSource<object> _showCompletion;
        private object _closeParameter;

        static DialogHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
        }

        public DialogHost()
        {
            CommandBindings.Add(new CommandBinding(CloseDialogCommand, OnCloseDialogExecuted));
            Loaded += (s, e) => { if (!LoadedInstances.Contains(this)) LoadedInstances.Add(this); };
            Unloaded += (s, e) => LoadedInstances.Remove(this);
        }

        public static readonly DependencyProperty IdentifierProperty = DependencyProperty.Register(
            nameof(Identifier), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        public object Identifier
        {
            get => GetValue(IdentifierProperty);
            set => SetValue(IdentifierProperty, value);
        }

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(DialogHost),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(
            nameof(DialogContent), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        public object DialogContent
        {
            get => GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        /// <summary>
        /// Opens <paramref name="content"/> in the loaded DialogHost whose Identifier equals
        /// <paramref name="dialogIdentifier"/>; the task ends when that dialog closes, with the
        /// parameter of the CloseDialogCommand that closed it (null when closed through IsOpen).
        /// </summary>
        public static Task<object> Show(object content, object dialogIdentifier)
        {
            var host = GetInstance(dialogIdentifier);
            if (host.IsOpen)
                throw new InvalidOperationException("DialogHost is already open.");

            host.DialogContent = content;
            host._showCompletion = new TaskCompletionSource<object>();
            var task = host._showCompletion.Task;
            host.IsOpen = true;
            return task;
        }

        public static bool IsDialogOpen(object dialogIdentifier)
        {
            return GetInstance(dialogIdentifier).IsOpen;
        }

        private static DialogHost GetInstance(object dialogIdentifier)
        {
            if (LoadedInstances.Count == 0)
                throw new InvalidOperationException("No loaded DialogHost instances.");

            var host = LoadedInstances.FirstOrDefault(h => Equals(h.Identifier, dialogIdentifier));
            if (host == null)
                throw new InvalidOperationException("No loaded DialogHost has an Identifier matching '" + dialogIdentifier + "'.");
            return host;
        }

        private void OnCloseDialogExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (!IsOpen)
                return;
            _closeParameter = e.Parameter;
            IsOpen = false;
            e.Handled = true;
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = (DialogHost)d;
            if ((bool)e.NewValue)
            {
                host._closeParameter = null;
                return;
            }

            var completion = host._showCompletion;
            var result = host._closeParameter;
            host._showCompletion = null;
            host._closeParameter = null;
            completion?.TrySetResult(result);
        }
    }
}
