using System.Text;

namespace ST.Common.ToolsHelper
{
    /// <summary>
    /// 转换帮助类：文本规范化、分数颜色
    /// </summary>
    public static partial class ConvertHelper
    {
        private const string ZhPunctuation = "，。！？：；“”‘’（）【】《》、—～";
        private const string EnPunctuation = ",.!?:;\"\"''()[]<>,-~";

        /// <summary>
        /// 中文标点转为英文标点（省略号 …… 转为 ...）
        /// </summary>
        public static string Zh2En(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                int i = ZhPunctuation.IndexOf(c);
                if (c == '…')
                {
                    sb.Append("...");
                }
                else
                {
                    sb.Append(i < 0 ? c : EnPunctuation[i]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 全角字符转为半角字符
        /// </summary>
        public static string ToDBC(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] == '\u3000')
                {
                    chars[i] = ' ';
                }
                else if (chars[i] >= '\uFF01' && chars[i] <= '\uFF5E')
                {
                    chars[i] = (char)(chars[i] - 0xFEE0);
                }
            }
            return new string(chars);
        }

        /// <summary>
        /// 去掉末尾的标点和空白
        /// </summary>
        public static string TrimEndPunctuation(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            int end = text.Length;
            while (end > 0 && (char.IsPunctuation(text[end - 1]) || char.IsWhiteSpace(text[end - 1])))
            {
                end--;
            }
            return text.Substring(0, end);
        }

        /// <summary>
        /// 分数对应的颜色：75 以上绿色，60 以上橙色，30 以上橙红，其余红色
        /// </summary>
        public static string ConvertNumberToColor(this float score)
        {
            if (score > 75)
            {
                return "#00d819";
            }
            if (score > 60)
            {
                return "#ff8400";
            }
            if (score > 30)
            {
                return "#ff5300";
            }
            return "#ff0000";
        }

        /// <summary>
        /// 实时反馈的单词颜色：60 分及以上绿色，其余红色
        /// </summary>
        public static string ConvertNumberToColor2(this float score)
        {
            return score >= 60 ? "#00d819" : "#ff0000";
        }
    }
}
