using System.Collections.Generic;

namespace ST.Models.Paper
{
    /// <summary>
    /// 当前选中的试卷: its questions in paper_detail.
    /// </summary>
    public class PaperInfo
    {
        public List<Paper_DetailItem> paper_detail { get; set; }
    }

    /// <summary>
    /// 大题
    /// </summary>
    public class Paper_DetailItem
    {
        public string qs_id { get; set; }
        public string qs_title { get; set; }
        public string qs_content { get; set; }
        public string source_content { get; set; }
        /// <summary>
        /// Text: a number in the JSON arrives as its text, and is passed on as is with the answer.
        /// </summary>
        public string qs_type { get; set; }
        public List<Paper_InfoItem> info { get; set; }
    }

    /// <summary>
    /// 小题
    /// </summary>
    public class Paper_InfoItem
    {
        public string info_id { get; set; }
        public string qs_id { get; set; }
        public string qs_type { get; set; }
        /// <summary>
        /// Order of the entry within its question; a number given as text in the JSON is read as
        /// the number, so "10" sorts after "9".
        /// </summary>
        public int info_sort { get; set; }
        public string info_content { get; set; }
        public string info_content_img { get; set; }
        public string info_content_source_content { get; set; }
        public int info_repet_times { get; set; }
        public string source_content { get; set; }
        public List<Paper_ItemsItem> items { get; set; }
    }

    public class Paper_ItemsItem
    {
        public string item_id { get; set; }
        public int item_no { get; set; }
        public float item_score { get; set; }
        public string item_content { get; set; }
        /// <summary>
        /// JSON text of the item's KeyWordEx.
        /// </summary>
        public string item_keyword { get; set; }
        public string item_remark { get; set; }
        public int item_prepare_second { get; set; }
        public int item_answer_second { get; set; }
        public int item_repet_times { get; set; }
        public string source_content { get; set; }
        public string img_source_content { get; set; }
        public string zh_translation { get; set; }
        public List<Paper_AnswersItem> answers { get; set; }
    }

    /// <summary>
    /// 参考答案
    /// </summary>
    public class Paper_AnswersItem
    {
        public string answer_content { get; set; }
    }
}
