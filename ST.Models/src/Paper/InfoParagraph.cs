using System.Collections.Generic;

namespace ST.Models.Paper
{
    /// <summary>
    /// 段落: a group of a question's info entries read as one text; item names the entries by
    /// info_id.
    /// </summary>
    public class InfoParagraph
    {
        public string group_id { get; set; }
        public string group_duration { get; set; }
        public string source_content { get; set; }
        public string answer_content { get; set; }
        public List<Paper_InfoItem> item { get; set; }
        public string qs_id { get; set; }
        public string qs_type { get; set; }
    }
}
