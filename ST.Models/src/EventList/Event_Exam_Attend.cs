/*
 * Carries one exam attendance record for Newtonsoft.Json; scores stay nullable, so a missing score
 * reads as null rather than zero, and two derived flags are read from the string redo and resubmit
 * settings.
 */
using Newtonsoft.Json;

namespace ST.Models.EventList
{
	public class Event_Exam_Attend
	{
        public string exam_attend_id { get; set; }
		public double? score { get; set; }
		public double? ratio_score { get; set; }
		public double? exam_process { get; set; }
		public int exam_type { get; set; }
		public string status { get; set; }
		public string exam_id { get; set; }
		public string exam_title { get; set; }
		public int finish_time { get; set; }
		// 是否过期
		public int is_expired { get; set; }
		public int publish_time { get; set; }
		public int start_at { get; set; }
		public int ended_at { get; set; }
		public string exam_status { get; set; }
		public string exam_time { get; set; }
		public string exam_des { get; set; }
        // 重做设置 0 可重做
        public string redo_setting { get; set; }
		/// <summary>
		/// Skipped by JSON; true only for the exact string "0", so null or any other value means no
		/// redo.
		/// </summary>
		[JsonIgnore]
		public bool CanRedo => redo_setting == "0";
        // 重提交设置 0 可重提交
        public string submit_setting { get; set; }
		[JsonIgnore]
		public bool CanReSubmit => submit_setting == "0";
        // 比例设置
        public double? ratio_setting { get; set; }
	}
}
