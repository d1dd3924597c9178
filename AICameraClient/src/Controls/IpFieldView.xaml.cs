/*
 * A WPF user control edits an IPv4 address as four text boxes and keeps them in step with one
 * bindable string. Setting IpAddress to a valid dotted address splits it into the four portion
 * properties. Editing a portion cleans and clamps its text, then writes the joined address back to
 * IpAddress, which binds two-way by default. Keyboard, mouse and text handlers move focus between
 * the boxes, using the names in m_ipPortionList to keep their order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Genetec.Sdk.Workspace.Services;
using Genetec.Sdk;

namespace AICameraClient.Controls
{
    /// <summary>
    /// IpFieldView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class IpFieldView : UserControl, INotifyPropertyChanged
    {
        #region IpAddress Dependency Property

        public static readonly DependencyProperty IpAddressProperty = DependencyProperty.Register("IpAddress", typeof(string), typeof(IpFieldView),
            new FrameworkPropertyMetadata("0.0.0.0", IpChangedCallback)
            {
                BindsTwoWayByDefault = true,
            });

        public string IpAddress
        {
            get => (string)GetValue(IpAddressProperty);
            set => SetValue(IpAddressProperty, value);
        }


        private static void IpChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ipFieldView = (IpFieldView)d;
            var ipAddress = (string)e.NewValue;

            if (ipAddress == null || !IsValidIpAddress(ipAddress)) return;

            var ipBytes = ToIpBytes(ipAddress);

            ipFieldView.IpFirstByte = ipBytes[0].ToString();
            ipFieldView.IpSecondByte = ipBytes[1].ToString();
            ipFieldView.IpThirdByte = ipBytes[2].ToString();
            ipFieldView.IpFourthByte = ipBytes[3].ToString();
        }

        private static bool IsValidIpAddress(string value)
        {
            return ValidIpRegex.IsMatch(value);
        }

        /// <summary>
        /// Invalid input yields four zero bytes. For valid input the regex guarantees exactly four
        /// parts, each within 0–255, so every ToByte call succeeds.
        /// </summary>
        public static byte[] ToIpBytes(string input)
        {
            var ipBytes = new byte[4];
            if (!IsValidIpAddress(input)) return ipBytes;

            var portions = input.Split('.');
            for (var i = 0; i < ipBytes.Length; i++)
            {
                ipBytes[i] = ToByte(portions[i]);
            }

            return ipBytes;
        }

        /// <summary>
        /// Any text that byte.TryParse rejects, including an empty portion, becomes 0.
        /// </summary>
        private static byte ToByte(string input)
        {
            return byte.TryParse(input, out var result) ? result : (byte)0;
        }

        #endregion IpAddress Dependency Property

        #region Ip String Field

        private string m_ipFirstByte = "0";
        private string m_ipSecondByte = "0";
        private string m_ipThirdByte = "0";
        private string m_ipFourthByte = "0";
                /// <summary>
                /// These must match the TextBox names in the XAML. FindNextTextBox and
                /// FindPreviousTextBox resolve neighbours through FindName, using their position in
                /// this list.
                /// </summary>
                private readonly List<string> m_ipPortionList = new List<string>
        {
            "FirstByteTextBox", "SecondByteTextBox", "ThirdByteTextBox", "FourthByteTextBox"
        };
        private static readonly Regex ValidIpRegex = new Regex(
            @"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");

        #endregion Ip String Field

        #region Ip String Property

        /// <summary>
        /// All four portion setters follow this pattern. A null result from GetValidIpPortion means
        /// the text was not numeric. In that case the setter returns without storing or notifying,
        /// so the field keeps its previous value.
        /// </summary>
        public string IpFirstByte
        {
            get => m_ipFirstByte;
            set
            {
                string ipPortion = GetValidIpPortion(value);
                if (ipPortion == null) return;
                m_ipFirstByte = ipPortion;

                NotifyPropertyChanged("IpFirstByte");
                UpdateIpAddress();
            }
        }

        public string IpSecondByte
        {
            get => m_ipSecondByte;
            set
            {
                var ipPortion = GetValidIpPortion(value);
                if (ipPortion == null) return;
                m_ipSecondByte = ipPortion;

                NotifyPropertyChanged("IpSecondByte");
                UpdateIpAddress();
            }
        }

        public string IpThirdByte
        {
            get => m_ipThirdByte;
            set
            {
                var ipPortion = GetValidIpPortion(value);
                if (ipPortion == null) return;
                m_ipThirdByte = ipPortion;

                NotifyPropertyChanged("IpThirdByte");
                UpdateIpAddress();
            }
        }

        public string IpFourthByte
        {
            get => m_ipFourthByte;
            set
            {
                var ipPortion = GetValidIpPortion(value);
                if (ipPortion == null) return;
                m_ipFourthByte = ipPortion;

                NotifyPropertyChanged("IpFourthByte");
                UpdateIpAddress();
            }
        }

        #endregion Ip String Property

        #region Ip String Method

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            // PropertyChanged 이벤트의 핸들러 호출
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Spaces and sign characters are stripped, then leading zeros. For example, " 0300"
        /// becomes "300", which is numeric but not a byte, so the result is "255". "-5" becomes
        /// "5", and "abc" returns null. Digits beyond the int range, such as "99999999999", also
        /// fail IsNumber and return null rather than being clamped.
        /// </summary>
        private string GetValidIpPortion(string rawIp)
        {
            rawIp = RemoveWhitespace(rawIp);
            rawIp = RemoveNumberSigns(rawIp);
            rawIp = RemoveLeadingZerosInByte(rawIp);
            // An empty result is accepted as an empty portion rather than rejected, so a box can
            // be cleared. UpdateIpAddress then treats it as 0.
            if (rawIp.Equals("")) return string.Empty;

            if (!IsNumber(rawIp)) return null;

            if (IsByte(rawIp)) return rawIp;

            return "255";
        }

        private string RemoveWhitespace(string input)
        {
            return input.Replace(" ", "");
        }

        /// <summary>
        /// The last character is always kept, so "000" becomes "0" and "007" becomes "7".
        /// </summary>
        private string RemoveLeadingZerosInByte(string input)
        {
            for (; input.StartsWith("0") && input.Length > 1; input = input.Remove(0, 1)
               )
            {
            }

            return input;
        }

        private string RemoveNumberSigns(string input)
        {
            return input.Replace("+", "").Replace("-", "");
        }

        private bool IsNumber(string input)
        {
            return !string.IsNullOrWhiteSpace(input) && int.TryParse(input, out var result);
        }

        private bool IsByte(string input)
        {
            return !string.IsNullOrWhiteSpace(input) && byte.TryParse(input, out var result);
        }

        /// <summary>
        /// The address is built from the stored fields, so any empty portion contributes 0. When
        /// the joined string differs from the current IpAddress, IpChangedCallback runs again and
        /// rewrites the portions from it.
        /// </summary>
        private void UpdateIpAddress()
        {
            IpAddress = ToByte(m_ipFirstByte) + "." + ToByte(m_ipSecondByte) + "." + ToByte(m_ipThirdByte) + "." +
                        ToByte(m_ipFourthByte);
        }

        #endregion Ip String Method

        #region Event Handler

        public IpFieldView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selecting all on focus lets typing replace the whole portion instead of appending to it.
        /// </summary>
        private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (sender is TextBox textBox) textBox.SelectAll();
        }

        /// <summary>
        /// Enter or period moves forward from any box except the fourth. Right moves forward only
        /// when the caret is at the end of the text, and Left moves back only when the caret is at
        /// the start.
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null) return;

            switch (e.Key)
            {
                case Key.Return:
                case Key.OemPeriod:
                    if (textBox.Name == "FourthByteTextBox") break;
                    var nextTextBox = FindNextTextBox(textBox);
                    if (nextTextBox == null) return;

                    nextTextBox.Focus();
                    // Handled, so the period is not typed into the next box.
                    e.Handled = true;
                    break;

                case Key.Right:
                    if (textBox.Name == "FourthByteTextBox" ||
                        textBox.CaretIndex != textBox.Text.Length) break;
                    var nextTextBox2 = FindNextTextBox(textBox);
                    if (nextTextBox2 == null) return;

                    nextTextBox2.Focus();
                    break;

                case Key.Left:
                    if (textBox.Name != "FirstByteTextBox" && textBox.CaretIndex == 0)
                    {
                        var prevTextBox = FindPreviousTextBox(textBox);
                        if (prevTextBox == null) return;

                        prevTextBox.Focus();
                    }

                    break;

                default:
                    break;
            }
        }
        

        private TextBox FindNextTextBox(TextBox curTextBox)
        {
            // FindIndex returns -1 for an unknown name, so the +1 yields index 0 and the first box
            // is returned. From the fourth box the index is 4, so the result is null.
            var currIndex = m_ipPortionList.FindIndex(x => x == curTextBox.Name) + 1;
            if (currIndex >= m_ipPortionList.Count) return null;

            object textBox = FindName(m_ipPortionList[currIndex]);
            return textBox == null ? null : textBox as TextBox;
        }


        private TextBox FindPreviousTextBox(TextBox curTextBox)
        {
            // An unknown name gives -2 here, and the first box gives -1, so both return null.
            var currIndex = m_ipPortionList.FindIndex(x => x == curTextBox.Name) - 1;
            if (currIndex < 0) return null;

            object textBox = FindName(m_ipPortionList[currIndex]);
            return textBox == null ? null : textBox as TextBox;
        }

        /// <summary>
        /// A click on a box without focus is swallowed, so it does not place the caret. Focusing
        /// the box instead triggers OnGotKeyboardFocus, whose SelectAll then stays in effect.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null) return;

            if (!textBox.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                textBox.Focus();
            }
        }


        /// <summary>
        /// Focus advances as soon as the text length equals the box's MaxLength. For example, with
        /// a MaxLength of 3, typing "192" jumps to the next box. The fourth box has no next box, so
        /// focus stays there.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null) return;
            if (textBox.Text.Length != textBox.MaxLength) return;

            var nextTextBox = FindNextTextBox(textBox);

            if (nextTextBox == null) return;

            nextTextBox.Focus();
        }

        #endregion Event Handler
    }
}
