using Newtonsoft.Json;

namespace ST.Common.ToolsHelper
{
    /// <summary>
    /// JSON 序列化帮助类
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// 转为 JSON 文本；字符串本身已是 JSON 文本，原样返回
        /// </summary>
        public static string ToJson(this object obj)
        {
            if (obj is string text)
            {
                return text;
            }
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// 由 JSON 文本反序列化
        /// </summary>
        public static T FromJson<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// 由 JSON 文本反序列化
        /// </summary>
        public static T JsonDeserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
