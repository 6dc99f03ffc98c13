using System.Collections.Generic;
using System.Linq;
using ST.Models.Paper;

namespace ST.Common.ToolsHelper
{
    /// <summary>
    /// 所选试卷的本地作答记录
    /// </summary>
    public static class SelectedPaperHelper
    {
        /// <summary>
        /// 把一次评分结果记入 GlobalUser.SelectExamAttendResult：已有 (qsId, itemId) 的记录则更新，否则新增。
        /// exam_score = overall / fullMark（fullMark 为 100 时记为 0–1 的比例）。
        /// </summary>
        public static void AddLocalDataToSelectExamAttendResult(this SyncScoreCallbckMessage msg, string itemId, string qsId, int fullMark)
        {
            if (msg?.ScoreResult?.result == null)
            {
                return;
            }
            if (GlobalUser.SelectExamAttendResult == null)
            {
                GlobalUser.SelectExamAttendResult = new List<Exam_Attend_Result_Item>();
            }
            var item = GlobalUser.SelectExamAttendResult.FirstOrDefault(e => e.qs_id == qsId && e.item_id == itemId);
            if (item == null)
            {
                item = new Exam_Attend_Result_Item { qs_id = qsId, item_id = itemId };
                GlobalUser.SelectExamAttendResult.Add(item);
            }
            item.exam_score = msg.ScoreResult.result.overall / fullMark;
            item.user_answer = msg.ScoreResult.audioUrl;
            item.score_result = msg.ScoreResult.ToJson();
        }
    }
}
