using Newtonsoft.Json;

namespace ST.Models.Paper
{
    /// <summary>
    /// 听力站口译详情
    /// </summary>
    public class InfoContent
    {
        /// <summary>
        /// 内容
        /// </summary>
        public string info_content { get; set; }
        /// <summary>
        /// 唯一标志
        /// </summary>
        public string info_id { get; set; }
        /// <summary>
        /// 子题唯一标志，可不关注
        /// </summary>
        public string qs_id { get; set; }
        /// <summary>
        /// 持续时间
        /// </summary>
        public string duration { get; set; }
        /// <summary>
        /// 答卷内容类型
        /// </summary>
        public string answer_type { get; set; }
        /// <summary>
        /// 得分
        /// </summary>
        public double info_score { get; set; }
    }

}
