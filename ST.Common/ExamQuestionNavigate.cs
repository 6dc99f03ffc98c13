namespace ST.Common
{
    /// <summary>
    /// 题目导航消息：上一题 / 下一题 / 题目列表等请求，以及宿主打开作业题目时的位置。
    /// </summary>
    public class ExamQuestionNavigate
    {
        /// <summary>
        /// 消息标识
        /// </summary>
        public static object ModelTarget { get; } = "ExamQuestionNavigate_ModelTarget";

        public ExamQuestionNavigate()
        {
        }

        /// <param name="qsIndex">大题序号</param>
        /// <param name="infoIndex">小题序号</param>
        /// <param name="index">在整份作业中的序号，0 即第一题</param>
        public ExamQuestionNavigate(int qsIndex, int infoIndex, int index)
        {
            QsIndex = qsIndex;
            InfoIndex = infoIndex;
            IsHead = index == 0;
        }

        public ExamQuestionNavigate(int qsIndex, int infoIndex, int index, bool autoNext)
            : this(qsIndex, infoIndex, index)
        {
            AutoNext = autoNext;
        }

        /// <summary>
        /// 大题序号
        /// </summary>
        public int QsIndex { get; set; }

        /// <summary>
        /// 小题序号
        /// </summary>
        public int InfoIndex { get; set; }

        /// <summary>
        /// 是否第一题（第一题不显示"上一题"）
        /// </summary>
        public bool IsHead { get; set; }

        /// <summary>
        /// 是否自动进入下一题
        /// </summary>
        public bool AutoNext { get; set; }
    }
}
