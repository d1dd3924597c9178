/*
 * Popup window whose title joins two localized strings with a slash and whose clear and close
 * buttons get localized captions; closing is the only action handled here.
 */
using System.Windows;
using System.Windows.Controls;

namespace AICameraClient.AICameraReport.Filter
{
    /// <summary>
    /// FFModelListPopup.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class FFModelListPopup : Window
    {
        public FFModelListPopup()
        {
            InitializeComponent();
            var language = Localization.Language.GetInstance();
            // The title reads as the manufacturer text, then " / ", then the model text.
            Title = $"{language.GetText("IDS_CMS_MANUFACTURER")} / {language.GetText("IDS_CMS_MODEL")}";
            btnClear.Content = language.GetText("IDS_CMS_DELETE_ALL");
            btnClose.Content = language.GetText("IDS_CMS_CLOSE");
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
