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
        }
    }
}
