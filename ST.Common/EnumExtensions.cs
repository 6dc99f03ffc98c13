using System;

namespace ST.Common
{
    /// <summary>
    /// 枚举扩展
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// 枚举的整数值
        /// </summary>
        public static int Value(this Enum value)
        {
            return Convert.ToInt32(value);
        }
    }
}
