using Framework.Engine;
using ST.Models.Api;

namespace ST.Common
{
    /// <summary>
    /// 评分请求：题目页面把录音和作答记录交给宿主评分/提交，
    /// 宿主在 ModelTarget 上以 SyncScoreCallbckMessage 回复。
    /// </summary>
    public class ExamScoreNavigateMessage
    {
        public ExamScoreNavigateMessage(SubmitRecordModel model, string accname, EngineQsType engineQsType, string comparerFileName = "")
        {
            SubmitModel = model;
            AccName = accname;
            EngineQsType = engineQsType;
            ComparerFileName = comparerFileName;
        }

        public ExamScoreNavigateMessage(string modelTarget, SubmitRecordModel model, string accname, EngineQsType engineQsType, string eType = null, object tag = null)
        {
            ModelTarget = modelTarget;
            SubmitModel = model;
            AccName = accname;
            EngineQsType = engineQsType;
            EType = eType;
            Tag = tag;
        }

        /// <summary>
        /// 回复评分结果的消息标识
        /// </summary>
        public string ModelTarget { get; set; }

        /// <summary>
        /// 作答记录
        /// </summary>
        public SubmitRecordModel SubmitModel { get; set; }

        /// <summary>
        /// 录音文件（路径或文件名）
        /// </summary>
        public string AccName { get; set; }

        /// <summary>
        /// 评分题型
        /// </summary>
        public EngineQsType EngineQsType { get; set; }

        /// <summary>
        /// 对比文件名
        /// </summary>
        public string ComparerFileName { get; set; }

        /// <summary>
        /// 附加类型，原样带回 SyncScoreCallbckMessage.EType
        /// </summary>
        public string EType { get; set; }

        /// <summary>
        /// 附加数据
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// 分数换算比例
        /// </summary>
        public int Conversion { get; set; }

        /// <summary>
        /// 是否实时评分
        /// </summary>
        public bool OnRealTime { get; set; }

        /// <summary>
        /// 实时反馈（1 开启）
        /// </summary>
        public int OnRealTimeFeedBack { get; set; }

        /// <summary>
        /// 年龄段
        /// </summary>
        public int Agegroup { get; set; }

        /// <summary>
        /// 实时反馈结果的消息标识
        /// </summary>
        public string RealtimeFeedbackMessageToken { get; set; }
    }
}
