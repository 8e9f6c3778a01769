/*
 * A WPF control for one item picture that holds the picture, its Id and the remove button's
 * visibility as dependency properties, so XAML can bind them. Browsing loads a chosen file through
 * GlobalFunctions and shows the remove button. Removing swaps in the empty image, hides the button
 * and sets Id to 0.
 */
namespace Pos_dk.View.Item
{
    using Pos_dk.Helper;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using Forms = System.Windows.Forms;

    /// <summary>
    /// Interaction logic for ItemImageView.xaml
    /// </summary>
    public partial class ItemImageView : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public static readonly DependencyProperty RemoveImageVisibilityProperty =
            DependencyProperty.Register("RemoveImageVisibility", typeof(Visibility), typeof(ItemImageView), new PropertyMetadata());

        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register("Image", typeof(BitmapImage), typeof(ItemImageView), new PropertyMetadata());

        /// <summary>
        /// The registered name is "Id", matching the Id property below, so bindings use "Id" and
        /// not the field's name.
        /// </summary>
        public static readonly DependencyProperty ImageId =
            DependencyProperty.Register("Id", typeof(int), typeof(ItemImageView), new PropertyMetadata());

        private GlobalFunctions gf;

        public ItemImageView()
        {
            this.InitializeComponent();
            // With no picture chosen yet, the remove button starts hidden.
            this.RemoveImageVisibility = Visibility.Collapsed;

            this.gf = new GlobalFunctions();
        }

        public BitmapImage Image
        {
            get
            {
                return (BitmapImage)this.GetValue(ImageProperty);
            }

            set
            {
                this.SetValue(ImageProperty, value);
            }
        }

        public Visibility RemoveImageVisibility
        {
            get { return (Visibility)this.GetValue(RemoveImageVisibilityProperty); }
            set { this.SetValue(RemoveImageVisibilityProperty, value); }
        }

        public int Id
        {
            get { return (int)this.GetValue(ImageId); }
            set { this.SetValue(ImageId, value); }
        }

        private void BtnRemoveImage_Click(object sender, RoutedEventArgs e)
        {
            this.Image = this.gf.GetEmptyImage();
            this.RemoveImageVisibility = Visibility.Collapsed;
            // Zero is also the default value for this int property, so a removed image reads the
            // same as one never set.
            this.Id = 0;
        }

        private void BtnBrowsImage_Click(object sender, RoutedEventArgs e)
        {
            Forms.OpenFileDialog openFileDialog = new Forms.OpenFileDialog();
            openFileDialog.Filter = GlobalInfo.DialogFilter;
            openFileDialog.ShowDialog();

            // Cancelling the dialog leaves FileName empty, so the current picture and button state
            // stay as they were.
            if (openFileDialog.FileName != string.Empty)
            {
                // Id is not touched here, so an Id set earlier stays with the newly picked file.
                this.Image = this.gf.GetBitmapImageResizeAndCompressImage(openFileDialog.FileName, 500, 100L);
                this.RemoveImageVisibility = Visibility.Visible;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
