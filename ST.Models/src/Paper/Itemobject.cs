using System.Collections.Generic;
using Newtonsoft.Json;

namespace ST.Models.Paper
{
    /// <summary>
    /// 大体题目单元
    /// </summary>
    public class Itemobject
    {
        /// <summary>
        /// 子题唯一标志
        /// </summary>
        public string itemId { get; set; }

        /// <summary>
        /// 题号
        /// </summary>
        public int itemNo { get; set; }

        /// <summary>
        /// 优先级 （小的先显示）
        /// </summary>
        public int itemSort { get; set; }

        /// <summary>
        /// 题重要性
        /// </summary>
        public double? itemScore { get; set; }

        /// <summary>
        /// 题干文本
        /// </summary>
        public string itemContent { get; set; }

        /// <summary>
        /// 题干图片
        /// </summary>
        public string itemImage { get; set; }

        /// <summary>
        /// 音素列表
        /// </summary>
        public List<string> phonetics { get; set; }

        /// <summary>
        /// 题干音视频
        /// </summary>
        public string sourceContent { get; set; }

        /// <summary>
        /// Text that goes with sourceContent; it is a plain string with no format enforced here, so
        /// it may be empty even when sourceContent is set.
        /// </summary>
        public string sourceContentText { get; set; }

        /// <summary>
        /// 题型
        /// </summary>
        public string itemType { get; set; }

        /// <summary>
        /// 选项列表
        /// </summary>
        public List<Answer> answers { get; set; }
        /// <summary>
        /// 美化格式
        /// </summary>
        public object dialogue { get; set; }

        /// <summary>
        /// 本题得分
        /// </summary>
        public double? userScore { get; set; }

        /// <summary>
        /// 本题作答结果
        /// </summary>
        public string userAnswer { get; set; }

        /// <summary>
        /// 本题录音答案文件
        /// </summary>
        public string userAudio { get; set; }

        /// <summary>
        /// 得分结果 0-错误 1-正确
        /// </summary>
        public string scoreResult { get; set; }
    }

    /// <summary>
    /// 子题选项详细信息
    /// </summary>
    public class Answer
    {
        /// <summary>
        /// 选项ID
        /// </summary>
        public string answerId { get; set; }
        /// <summary>
        /// 选项文本
        /// </summary>
        public string answerContent { get; set; }
        /// <summary>
        /// 音频
        /// </summary>
        public string sourceContent { get; set; }
        /// <summary>
        /// 选项顺序号
        /// </summary>
        public int answerSort { get; set; }
        /// <summary>
        /// 正确答案 0-错误 1-正确
        /// </summary>
        public string answerIsRight { get; set; }
        /// <summary>
        /// 评测参数
        /// </summary>
        public Engine engine { get; set; }
    }

    /// <summary>
    /// 评测参数
    /// </summary>
    public class Engine
    {
        /// <summary>
        /// 音频类型，4-单词，5-句子，6-段落
        /// </summary>
        public int qType { get; set; }

        /// <summary>
        /// 评测类型，word sentence paragraph
        /// </summary>
        public string coreType { get; set; }

        /// <summary>
        /// 关键词，列表
        /// </summary>
        public List<Keypoints> keypoints { get; set; }

        /// <summary>
        /// Declared as object so the deserializer keeps whatever JSON shape arrives (number, array
        /// or map) without failing; callers must check the runtime type before reading it.
        /// </summary>
        public object keypoints_weight { get; set; }

        /// <summary>
        /// 否定文本,暂未开发
        /// </summary>
        public string negativeReftext { get; set; }

        /// <summary>
        /// 否定词，列表,暂未开发
        /// </summary>
        public List<Keypoints> negative_keypoints { get; set; }

        /// <summary>
        /// 需要评测的文本内容
        /// </summary>
        public string refText { get; set; }
        /// <summary>
        /// 读音，美音-en_us，英音-en_uk
        /// </summary>
        public object customized_pron { get; set; }
        /// <summary>
        /// Sent as an int rather than a bool, so the JSON carries 0 or 1; keep the int type or the
        /// serialized payload shape changes.
        /// </summary>
        public int paragraph_need_word_score { get;set; }
        /// <summary>
        /// Same 0/1 int convention as paragraph_need_word_score; a missing field deserializes to 0.
        /// </summary>
        public int getParam { get; set; }
        /// <summary>
        /// Same 0/1 int convention; a missing field deserializes to 0, so a default-constructed
        /// Engine never sets this on.
        /// </summary>
        public int attachAudioUrl { get; set; }

        /// <summary>
        /// Passed through as a raw string; null is serialized as JSON null unless serializer
        /// settings drop nulls.
        /// </summary>
        public string dict_type { get; set; }
    }

    /// <summary>
    /// 关键字结构
    /// </summary>
    public class Keypoints
    {
        /// <summary>
        /// 关键字
        /// </summary>
        public string keypoint { get; set; }
        /// <summary>
        /// 重要性
        /// </summary>
        public double? weight { get; set; }
    }

    /// <summary>
    /// 上传音频需要的参数
    /// </summary>
    public class Respondentobject
    {
        /// <summary>
        /// 音频部分，参考Engine
        /// </summary>
        public Engine engine { get; set; }

        /// <summary>
        /// 参数部分，参考Itemparam
        /// </summary>
        public Itemparam itemParam { get; set; }
    }

    /// <summary>
    /// 扩展参数结构
    /// </summary>
    public class Itemparam
    {
        /// <summary>
        /// 问题主体ID
        /// </summary>
        public string itemId { get; set; }
        /// <summary>
        /// 问题选项ID/或关联的上下文
        /// </summary>
        public string answerId { get; set; }
        /// <summary>
        /// 价值得分
        /// </summary>
        public string itemScore { get; set; }
        /// <summary>
        /// 主题答案
        /// </summary>
        public object itemAnswer { get; set; }
        /// <summary>
        /// 主题答案 0-文本 1-音视频
        /// </summary>
        public int itemAnswerType { get; set; }
        /// <summary>
        /// 题型
        /// </summary>
        public string qsType { get; set; }
        /// <summary>
        /// 问题ID
        /// </summary>
        public string qsId { get; set; }
        /// <summary>
        /// 题号
        /// </summary>
        public int itemNo { get; set; }
    }

    /// <summary>
    /// 试题导航用，记忆当前用户切换的项
    /// </summary>
    public class EventNavigator
    {
        /// <summary>
        /// Zero-based position in the question list; nothing here bounds it, so callers must clamp
        /// it against the current list count before indexing.
        /// </summary>
        public int QuestionIndex { get; set; }
        /// <summary>
        /// Zero-based position within the current question's items; it is tied to QuestionIndex, so
        /// moving to another question should reset this to 0 or it may point past the new item
        /// list.
        /// </summary>
        public int ItemsIndex { get; set; }

        /// <summary>
        /// 重置导航
        /// </summary>
        public void ResetIndex()
        {
            // Both indexes return to the first question and its first item together, so they never
            // end up pointing into different questions.
            QuestionIndex = ItemsIndex = 0;
        }
    }
}
