/*
 * Turns a display string into an XML fragment in which every case-insensitive occurrence of the
 * tree's search keyword is wrapped in a Span styled by the dynamic resource named in the converter
 * parameter. Outside search mode it returns the text unchanged. If the string, the tree or the
 * style key is missing, it returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Data;
using AICameraClient.Controls;

namespace AICameraClient.Converters
{
    [ValueConversion(typeof(string), typeof(string))]
    public class StringToInlineStringConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var inputStr = values[0] as string;
            var tree = values[1] as GenetecTree;
            var styleKey = parameter as string;

            if (inputStr != null && tree != null && !string.IsNullOrEmpty(styleKey))
            {
                if(false == tree.IsSearchMode)
                {
                    return inputStr;
                }
                var searchWord = tree.SearchKeyword;
                // Plain-text markers go in before escaping and are swapped for Span tags
                // afterwards, so SecurityElement.Escape escapes the user text but not the tags.
                // Example: "Front Door" with keyword "door" becomes "Front |~S~|Door|~E~|", then
                // "<Xml>Front <Span Style="{DynamicResource key}">Door</Span></Xml>".
                var bStart = @"|~S~|";
                var bEnd = @"|~E~|";
                StringBuilder outputStr = new StringBuilder();
                outputStr.Append("<Xml>");
                StringBuilder tempStr = new StringBuilder();

                var idxes = AllIndexesOf(inputStr, searchWord);
                int lastIndex = 0;
                foreach(var idx in idxes)
                {
                    var strayKeyword = inputStr.Substring(lastIndex, idx - lastIndex);
                    tempStr.Append(strayKeyword);
                    tempStr.Append(bStart);

                    // The match is taken from the input, so its original casing is kept even
                    // though the search ignores case.
                    var matchedKeyword = inputStr.Substring(idx, searchWord.Length);
                    tempStr.Append(matchedKeyword);
                    tempStr.Append(bEnd);
                    lastIndex = idx + searchWord.Length;
                }

                // Appends the text after the last match. With an empty keyword there are no
                // matches, and the whole string is wrapped without any Span.
                if(lastIndex < inputStr.Length)
                {
                    tempStr.Append(inputStr.Substring(lastIndex));
                }
                var styleStart = @"<Span Style=""{DynamicResource " + styleKey + @"}"">";
                var styleEnd = @"</Span>";
                var escapedStr = SecurityElement.Escape(tempStr.ToString());
                escapedStr = escapedStr.Replace(bStart, styleStart);
                escapedStr = escapedStr.Replace(bEnd, styleEnd);

                outputStr.Append(escapedStr);
                outputStr.Append("</Xml>");
                return outputStr.ToString();
            }
            return null;
        }

        private System.Collections.Generic.IEnumerable<int> AllIndexesOf(string source, string searchStr)
        {
            if (string.IsNullOrEmpty(searchStr))
            {
                yield break;
            }

            int index = 0;
            while (true)
            {
                index = source.IndexOf(searchStr, index, StringComparison.OrdinalIgnoreCase);
                if (index == -1)
                {
                    break;
                }
                yield return index;
                // The search continues past the end of each match, so matches never overlap. For
                // example, "aaa" searched for "aa" yields only index 0.
                index += searchStr.Length;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
