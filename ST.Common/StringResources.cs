using System;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using Framework.Logging;

namespace ST.Common
{
    /// <summary>
    /// 界面字符串。编号字符串取自调用程序集中名为 StringTable 的资源表。
    /// </summary>
    public class StringResources
    {
        /// <summary>
        /// 完成
        /// </summary>
        public static string Complete { get; } = "完成";

        /// <summary>
        /// 下一句
        /// </summary>
        public static string NextSentence { get; } = "下一句";

        /// <summary>
        /// 读取调用程序集 StringTable 资源表中编号为 index 的项；没有该资源表或该项时返回 null。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object Get(int index)
        {
            try
            {
                Assembly assembly = Assembly.GetCallingAssembly();
                string name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(".StringTable.resources", StringComparison.Ordinal) || n == "StringTable.resources");
                if (name == null)
                {
                    return null;
                }
                var manager = new ResourceManager(name.Substring(0, name.Length - ".resources".Length), assembly);
                return manager.GetObject(index.ToString());
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("读取字符串资源异常", ex);
                return null;
            }
        }
    }
}
