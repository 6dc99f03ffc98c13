using System.Collections.Generic;
using NAudio.Wave;
using ST.Models.Paper;
using VoiceRecorder.Audio;

namespace ST.Common
{
    /// <summary>
    /// 客户端全局状态：当前用户、所选试卷及作答结果、答题设置、共用的录音机与播放器。
    /// 由宿主在打开题目前设置。
    /// </summary>
    public static class GlobalUser
    {
        /// <summary>
        /// 当前登录用户
        /// </summary>
        public static UserInfo USER { get; set; } = new UserInfo();

        /// <summary>
        /// 答卷 id
        /// </summary>
        public static string AttendPaperItemId { get; set; }

        /// <summary>
        /// 是否处于答题状态（考试流程只在为 true 时继续）
        /// </summary>
        public static bool DoAnswer { get; set; }

        /// <summary>
        /// 自动下一题
        /// </summary>
        public static bool AutoGoOn { get; set; }

        /// <summary>
        /// 自动播放答案音频
        /// </summary>
        public static bool AutoPlayAnswerAudio { get; set; }

        /// <summary>
        /// 显示中文提示
        /// </summary>
        public static bool ShowChineseTip { get; set; }

        /// <summary>
        /// 显示"不读题号"提示
        /// </summary>
        public static bool ShowNoReadNameTip { get; set; }

        /// <summary>
        /// 作业完成时的得分方式（ScoreType 常量）
        /// </summary>
        public static int DoneScore { get; set; }

        /// <summary>
        /// 所选试卷
        /// </summary>
        public static PaperInfo SelectPaperInfo { get; set; }

        /// <summary>
        /// 所选试卷的作答结果（作业页面在本地记录每次评分）
        /// </summary>
        public static List<Exam_Attend_Result_Item> SelectExamAttendResult { get; set; } = new List<Exam_Attend_Result_Item>();

        /// <summary>
        /// 所选试卷名称（课程音频目录）
        /// </summary>
        public static string SelectPaperName { get; set; }

        /// <summary>
        /// 所选试卷编号（课程音频目录）
        /// </summary>
        public static string SelectPaperNumber { get; set; }

        /// <summary>
        /// 上一次特殊评分结果（JSON）
        /// </summary>
        public static string LastSpecialScoreJson { get; set; }

        /// <summary>
        /// "下一题"按钮文字
        /// </summary>
        public static string QsTypeName { get; set; }

        /// <summary>
        /// 最后一题时按钮文字
        /// </summary>
        public static string QsTypeNameWhenLast { get; set; }

        /// <summary>
        /// 题目图片可用的扩展名（大写）
        /// </summary>
        public static string InfoContentImgTypes { get; set; }

        /// <summary>
        /// 题目资源地址前缀（相对地址以服务根地址补全）
        /// </summary>
        public static string QNA_RESOURCE { get; set; }

        /// <summary>
        /// 提示：听录音
        /// </summary>
        public static string TIP_LISTENING { get; set; }

        /// <summary>
        /// 提示：准备
        /// </summary>
        public static string TIP_THINKING { get; set; }

        /// <summary>
        /// 提示：作答
        /// </summary>
        public static string TIP_ANSWERING { get; set; }

        /// <summary>
        /// 共用录音机
        /// </summary>
        public static AudioRecorder Recorder { get; set; }

        /// <summary>
        /// 共用播放器
        /// </summary>
        public static IWavePlayer WavePlayer { get; set; }
    }

    /// <summary>
    /// 登录用户信息
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// 接口访问令牌
        /// </summary>
        public string Token { get; set; }
    }
}
