/*
 * Carries one exam entry in a paper list: its id, its total score as text, its question type and
 * its detail entries.
 */
using System.Collections.Generic;
using ST.Models.Api;

namespace ST.Models.Paper
{
    /// <summary>
    /// 试卷列表
    /// </summary>
    public class ExamListItem 
    {
        public string examId { get; set; }
        public string totalScore { get; set; }
        public QsType type { get; set; }

        public List<ExamDetailListItem> examDetailList { get; set; }
    }
}
