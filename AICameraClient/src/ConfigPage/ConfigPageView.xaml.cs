using System.Windows.Controls;
using Genetec.Sdk;

namespace AICameraClient.ConfigPage
{
    /// <summary>
    /// The plugin's config page: the activated cameras with their connection status, and the add,
    /// edit and delete buttons of ConfigPageViewModel.
    /// </summary>
    public partial class ConfigPageView : UserControl
    {
        public ConfigPageView()
        {
            InitializeComponent();
        }

        public void Initialize(IEngine sdkEngine)
        {
            m_tree.Initialize(sdkEngine);
        }
    }
}
