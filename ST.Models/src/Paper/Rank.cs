using Newtonsoft.Json;

namespace ST.Models.Paper
{
    /// <summary>
    /// 答卷底部排行榜
    /// </summary>
    public class Rank
    {
        /// <summary>
        /// 题目本身得分(平均分)
        /// </summary>
        public string itemRank { get; set; }
        /// <summary>
        /// 用户得分
        /// </summary>
        public string userRank { get; set; }
    }
}
