/*
 * Removes every marker sequence matched by the pattern, and every ampersand, from the bound
 * string, leaving the text that sat between them. Null or non-string input becomes an empty
 * string, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace Plugin.Exam.Qs.HomWork.WordRead
{
    /// <summary>
    /// 纠音提示：TaskWordVM 用标记包住音标（"%#^23K5%…%#^23P5%"、"&amp;…&amp;"），界面只显示标记之间的音标
    /// </summary>
    public class PhoneticMarkerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Regex.Replace(value as string ?? "", @"%#\^23[KP]5%|&", "");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
