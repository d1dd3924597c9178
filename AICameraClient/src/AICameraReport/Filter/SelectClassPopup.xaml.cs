/*
 * Popup with five localized buttons; each records its choice in numSelectedMenu and closes the
 * window, and the caller reads the field afterwards: 0 person, 1 face, 2 vehicle, 3 license plate,
 * 4 road AI group.
 */
using System.Windows;


namespace AICameraClient.AICameraReport.Filter
{
    /// <summary>
    /// SelectClassPopup.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SelectClassPopup : Window
    {
        public SelectClassPopup()
        {
            InitializeComponent();
            SetLanguage();
        }

        /// <summary>
        /// Can be called again to re-read all five captions from the current Language instance.
        /// </summary>
        public void SetLanguage()
        {
            var language = Localization.Language.GetInstance();
            btnPerson.Content = language.GetText("IDS_CMS_HUMAN");
            btnFace.Content = language.GetText("IDS_CMS_FACE");
            btnVehicle.Content = language.GetText("IDS_CMS_VEHICLE");
            btnLicensePlate.Content = language.GetText("IDS_CMS_LICENSE_PLATE");
            btnFFGroup.Content = language.GetText("IDS_CMS_ROAD_AI");
        }

        /// <summary>
        /// Starts at 0, so closing the window without pressing a button reads the same as choosing
        /// the person button.
        /// </summary>
        public int numSelectedMenu = 0;

        private void BtnPerson_Click(object sender, RoutedEventArgs e)
        {
            numSelectedMenu = 0;
            Close();
        }
        private void BtnFace_Click(object sender, RoutedEventArgs e)
        {
            numSelectedMenu = 1;
            Close();
        }
        private void BtnVehicle_Click(object sender, RoutedEventArgs e)
        {
            numSelectedMenu = 2;
            Close();
        }
        private void BtnLicensePlate_Click(object sender, RoutedEventArgs e)
        {
            numSelectedMenu = 3;
            Close();
        }
        private void BtnFFGroup_Click(object sender, RoutedEventArgs e)
        {
            numSelectedMenu = 4;
            Close();
        }
    }
}
