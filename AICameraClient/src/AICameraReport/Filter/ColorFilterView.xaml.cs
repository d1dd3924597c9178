/*
 * Lets the user pick up to two of nine colour toggle buttons and exposes the choice as a ulong bit
 * mask. Clicks rebuild the mask from the buttons, and any new ColorMask value, including one set
 * through a binding, is pushed back to the buttons by ShowMask. Tooltips come from the shared
 * localisation instance.
 */
using AICameraClient.Localization;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Colors = AICameraClient.AICameraCommonLib.Colors;

namespace AICameraClient.AICameraReport.Filter
{
    /// <summary>
    /// Interaction logic for ColorFilterView.xaml
    /// </summary>
    public partial class ColorFilterView : UserControl
    {
        Language LanguageInstance;
        /// <summary>
        /// The index in this list defines the colour: index i is colour i + 1 in both mask loops,
        /// so reordering the Add calls changes what the mask means.
        /// </summary>
        private List<ToggleButton> lstBtn = new List<ToggleButton>();

        /// <summary>
        /// The checked colours as a filter mask: the bit of each button's colour by Colors.
        /// </summary>
        public static readonly DependencyProperty ColorMaskProperty = DependencyProperty.Register("ColorMask", typeof(ulong), typeof(ColorFilterView),
            new FrameworkPropertyMetadata(0UL, (d, e) => ((ColorFilterView)d).ShowMask((ulong)e.NewValue)) { BindsTwoWayByDefault = true });

        public ulong ColorMask
        {
            get => (ulong)GetValue(ColorMaskProperty);
            set => SetValue(ColorMaskProperty, value);
        }

        public ColorFilterView()
        {
            InitializeComponent();
            lstBtn.Add(btnBlack);
            lstBtn.Add(btnGray);
            lstBtn.Add(btnWhite);
            lstBtn.Add(btnRed);
            lstBtn.Add(btnOrange);
            lstBtn.Add(btnYellow);
            lstBtn.Add(btnGreen);
            lstBtn.Add(btnBlue);
            lstBtn.Add(btnPurple);

            Init();
            // SetLanguage reads this field, so it must be assigned before that call.
            LanguageInstance = AICameraClient.Localization.Language.GetInstance();
            SetLanguage();
        }

        public void SetLanguage()
        {
            btnBlack.ToolTip = LanguageInstance.GetText("IDS_CMS_COLOR_BLACK");
            btnGray.ToolTip = LanguageInstance.GetText("IDS_CMS_COLOR_GRAY");
            btnWhite.ToolTip = LanguageInstance.GetText("IDS_CMS_COLOR_WHITE");
            btnRed.ToolTip = LanguageInstance.GetText("IDS_CMS_COLOR_RED");
            btnOrange.ToolTip = LanguageInstance.GetText("IDS_CMS_COLOR_ORANGE");
            btnYellow.ToolTip = LanguageInstance.GetText("IDS_CMS_COLOR_YELLOW");
            btnGreen.ToolTip = LanguageInstance.GetText("IDS_CMS_COLOR_GREEN");
            btnBlue.ToolTip = LanguageInstance.GetText("IDS_CMS_COLOR_BLUE");
            btnPurple.ToolTip = LanguageInstance.GetText("IDS_CMS_COLOR_PURPLE");
        }

        /// <summary>
        /// Unchecks the buttons only; ColorMask keeps its value until the next click or property
        /// change.
        /// </summary>
        public void Init()
        {
            foreach (var b in lstBtn)
            {
                b.IsChecked = false;
            }
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            var tbtn = sender as ToggleButton;
            if (tbtn == null)
                return;

            // The clicked button has already toggled when Click fires, so this count includes its
            // new state.
            var nCheck = 0;

            foreach (var btn in lstBtn)
            {
                if (btn.IsChecked == true)
                {
                    nCheck++;
                }
            }

            // Undoes a third selection to cap the filter at two colours: with Red and Blue
            // checked, clicking Green gives nCheck 3 and Green is unchecked again.
            if (nCheck > 2)
            {
                tbtn.IsChecked = false;
            }

            ulong mask = 0;
            for (int i = 0; i < lstBtn.Count; i++)
            {
                // With Black (index 0) and Gray (index 1) checked, the mask is ToMaskBit(1) |
                // ToMaskBit(2).
                mask |= lstBtn[i].IsChecked == true ? Colors.ToMaskBit((ulong)i + 1) : 0;
            }
            ColorMask = mask;
        }

        private void ShowMask(ulong mask)
        {
            for (int i = 0; i < lstBtn.Count; i++)
            {
                // Mask bits with no matching button are ignored.
                lstBtn[i].IsChecked = (mask & Colors.ToMaskBit((ulong)i + 1)) != 0;
            }
        }
    }
}
