using System.Security.Cryptography;
using System.Text;

namespace ST.Common.ToolsHelper
{
    /// <summary>
    /// 加密帮助类
    /// </summary>
    public class SecurityHelper
    {
        /// <summary>
        /// HMAC-MD5，返回小写十六进制
        /// </summary>
        public static string HmacMd5Encrypt(string text, string key, Encoding encoding)
        {
            using (var hmac = new HMACMD5(encoding.GetBytes(key)))
            {
                byte[] hash = hmac.ComputeHash(encoding.GetBytes(text ?? string.Empty));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
