using System;
using System.IO;

namespace ST.Common.ToolsHelper
{
    /// <summary>
    /// 课程加密音频文件
    /// </summary>
    public class FileSecretHelper
    {
        /// <summary>
        /// 解密课程音频文件。本程序不带解密实现：总是抛出 NotSupportedException。
        /// </summary>
        public static Stream DecryptFile0(string filePath, string key)
        {
            throw new NotSupportedException("Decrypting course audio files is not supported.");
        }
    }
}
