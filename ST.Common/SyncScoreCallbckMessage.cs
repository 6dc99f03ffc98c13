using ST.Models.Score;

namespace ST.Common
{
    /// <summary>
    /// 评分结果：宿主评分后在请求的 ModelTarget 上发回题目页面。
    /// </summary>
    public class SyncScoreCallbckMessage
    {
        /// <summary>
        /// 评分结果（result 为 null 表示未能评分）
        /// </summary>
        public ScoreRoot ScoreResult { get; set; }

        /// <summary>
        /// 请求的消息标识
        /// </summary>
        public string ModelTarget { get; set; }

        /// <summary>
        /// 请求的附加类型
        /// </summary>
        public string EType { get; set; }
    }
}
