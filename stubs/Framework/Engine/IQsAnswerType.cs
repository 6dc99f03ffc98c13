// Stand-in for the speech-scoring engine's answer kinds (Framework.Engine, outside code that can't be
// had): the value the plug-in sends as item_answer_type.
namespace Framework.Engine
{
    /// <summary>题目作答类型。</summary>
    public static class IQsAnswerType
    {
        /// <summary>单词朗读（录音作答，与其他录音题的 item_answer_type = 2 相同）。</summary>
        public const int Words = 2;
    }
}
