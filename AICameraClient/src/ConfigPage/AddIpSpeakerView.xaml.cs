/*
 * Code-behind for a window that refuses to close while its AddIpSpeakerViewModel reports CanClose
 * as false, and swaps a masked password box for a plain-text copy on demand.
 */
using RenlaRel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace AICameraClient.ConfigPage
{
    /// <summary>
    /// AddIpSpeakerView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AddIpSpeakerView : CustomWindow
    {
        public AddIpSpeakerView()
        {
            InitializeComponent();
        }

        private void Main_Closing(object sender, CancelEventArgs e)
        {
            // If the DataContext is null or of another type, the window closes without any check.
            var vm = DataContext as AddIpSpeakerViewModel;

            if (vm == null)
                return;

            if (!vm.CanClose)
                e.Cancel = true;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The password is copied only at the moment of checking, so the plain-text view is a
            // snapshot.
            tblPWUnmask.Text = pbBox.Password;
            pbBox.Visibility = Visibility.Hidden;
            tblPWUnmask.Visibility = Visibility.Visible;
        }

        private void ChkShowPW_Unchecked(object sender, RoutedEventArgs e)
        {
            pbBox.Visibility = Visibility.Visible;
            tblPWUnmask.Visibility = Visibility.Hidden;
        }
    }
}
