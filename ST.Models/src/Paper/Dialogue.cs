using Newtonsoft.Json;

namespace ST.Models.Paper
{
    /// <summary>
    /// 题干对话美化样式
    /// </summary>
    public class Dialogue
    {
        /// <summary>
        /// 角色 0-机器人 1-对话者1 2-对话者2
        /// </summary>
        public string role { get; set; }
        /// <summary>
        /// 名字
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 头像
        /// </summary>
        public string pic { get; set; }
        /// <summary>
        /// 文本
        /// </summary>
        public string text { get; set; }
        /// <summary>
        /// 音频
        /// </summary>
        public string audio { get; set; }
        /// <summary>
        /// 优先级
        /// </summary>
        public int sort { get; set; }

        /// <summary>
        /// 美化格式
        /// </summary>
        public Format format { get; set; }
    }

    /// <summary>
    /// 美化样式定义
    /// </summary>
    public class Format
    {
        /// <summary>
        /// 字体颜色
        /// </summary>
        public string color { get; set; }
        /// <summary>
        /// 字体样式
        /// </summary>
        public string font { get; set; }
        /// <summary>
        /// 文字
        /// </summary>
        public string text { get; set; }
        /// <summary>
        /// 背景色
        /// </summary>
        public string backgroundColor { get; set; }
        /// <summary>
        /// 十字边距
        /// </summary>
        public string display { get; set; }
        /// <summary>
        /// 居中方式
        /// </summary>
        public string textAlign { get; set; }
    }
}
