/*
 * Holds one homework report: the exam-level record carries exam, class and timing data plus
 * summary figures, and its stu_list holds per-student entries. Counts, scores and flags are
 * strings while the publish, finish and exam times are long integers, so callers must parse the
 * strings before comparing or averaging them. Each entry repeats exam_id, agent_id and class_id
 * from the report.
 */
using System;
using System.Collections.Generic;

namespace ST.Models.Score
{
    public class HomeworkStudentReports
    {
        public string exam_id { get; set; }

        public string agent_id { get; set; }

        public string exam_type { get; set; }

        public string exam_title { get; set; }

        public string exam_des { get; set; }

        public string exma_scene { get; set; }

        public string user_id { get; set; }

        public string class_id { get; set; }

        public string group_id { get; set; }

        public long publish_time { get; set; }

        public long finish_time { get; set; }

        public long exam_time { get; set; }

        public string show_result { get; set; }

        public string exam_user_num { get; set; }

        public string finish_user_num { get; set; }

        public string average_score { get; set; }

        public string need_score { get; set; }

        public string exam_paper_id { get; set; }

        public string status { get; set; }

        public string created_at { get; set; }

        public string updated_at { get; set; }

        public string model_type { get; set; }

        public string rate_score { get; set; }

        public string create_type { get; set; }

        public string exam_version { get; set; }

        public string paper_type { get; set; }

        /// <summary>
        /// Both ranks are ints, so an unset rank reads as zero.
        /// </summary>
        public int score_rank { get; set; }

        public int time_rank { get; set; }

        /// <summary>
        /// No constructor creates this list, so it stays null until assigned; check it before
        /// iterating.
        /// </summary>
        public List<stu_list> stu_list { get; set; }
    }

    public class stu_list
    {
        public string exam_attend_id { get; set; }

        public string agent_id { get; set; }

        public string user_id { get; set; }

        public string exam_id { get; set; }

        public string score { get; set; }

        /// <summary>
        /// These scores are nullable, so a missing value stays null instead of reading as zero.
        /// </summary>
        public double? ratio_score { get; set; }

        public double? avg_score { get; set; }

        public string start_at { get; set; }

        public string ended_at { get; set; }

        public string class_id { get; set; }

        public string is_scored { get; set; }

        public string created_at { get; set; }

        public string updated_at { get; set; }

        public string onback { get; set; }

        public string exam_remark { get; set; }

        public string status { get; set; }

        public string is_shijuan { get; set; }

        public string exam_process { get; set; }

        public string paper_score { get; set; }

        public string is_current { get; set; }

        public string process_version { get; set; }

        public string result_ids { get; set; }

        public string user_name { get; set; }

        public int RankIndex { get; set; }

        public string StatusString { get; set; }
        public string FinishData { get; set; }

        /// <summary>
        /// An unset DateTime is DateTime.MinValue, which sorts before any real finish time.
        /// </summary>
        public DateTime FinishDataForRankOnly { get; set; }
    }
}
