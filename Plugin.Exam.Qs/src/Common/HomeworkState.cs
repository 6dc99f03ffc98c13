namespace Plugin.Exam.Qs.Common
{
    /// <summary>
    /// 作业状态
    /// </summary>
    public enum HomeworkState
    {
        /// <summary>
        /// 作答中（提交评分时随请求带出）
        /// </summary>
        Handing = 1
    }
}
