/*
 * Code-behind of the add-camera window. It cancels closing while the view model reports a test
 * running, and copies the password box into the view model on each change, because
 * PasswordBox.Password cannot be data-bound.
 */
using System.ComponentModel;
using System.Windows;
using RenlaRel;

namespace AICameraClient.ConfigPage
{
    /// <summary>
    /// Dialog that tests the account of cameras to add or edit; see AddCameraViewModel.
    /// </summary>
    public partial class AddCameraView : CustomWindow
    {
        public AddCameraView()
        {
            InitializeComponent();
        }

        private void Main_Closing(object sender, CancelEventArgs e)
        {
            if (DataContext is AddCameraViewModel vm && !vm.CanClose)
            {
                e.Cancel = true;
            }
        }

        private void PbBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((AddCameraViewModel)DataContext).InputPassword = pbBox.Password;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
