namespace ST.Common
{
    /// <summary>
    /// 菜单文字
    /// </summary>
    public class ResString
    {
        /// <summary>
        /// 完成
        /// </summary>
        public static string Menu_Complete { get; } = "完成";

        /// <summary>
        /// 下一题
        /// </summary>
        public static string Menu_Next { get; } = "下一题";
    }
}
