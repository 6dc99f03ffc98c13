// Stand-in for the speech-scoring engine's request parameters (Framework.Engine.Models, outside code
// that can't be had): the members the plug-in sets; SpeechEngine reads RefText, Scale and Precision.
using Framework.Engine.Enums;

namespace Framework.Engine.Models
{
    /// <summary>单次评测参数。</summary>
    public class EngineStartUpSingleParameter
    {
        /// <summary>评测模式。</summary>
        public Constant.EngineMode EType { get; set; }

        /// <summary>题目分类。</summary>
        public EngineQClass QsClass { get; set; }

        /// <summary>分数精度：分数取该值的整数倍（0 按 1）。</summary>
        public int Precision { get; set; }

        /// <summary>满分（0 按 100）。</summary>
        public int Scale { get; set; }

        /// <summary>参考文本（题干）。</summary>
        public string RefText { get; set; }

        /// <summary>段落评测时是否给出单词分数。</summary>
        public int paragraph_need_word_score { get; set; }

        /// <summary>是否返回请求参数。</summary>
        public int getParam { get; set; }

        /// <summary>是否附带录音地址。</summary>
        public int attachAudioUrl { get; set; }
    }
}
