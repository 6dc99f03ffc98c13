// Stand-in for the speech-scoring engine's constants (Framework.Engine, outside code that can't be
// had): the engine mode the plug-in names.
namespace Framework.Engine
{
    /// <summary>引擎常量。</summary>
    public class Constant
    {
        /// <summary>评测模式。</summary>
        public enum EngineMode
        {
            ChineseSentence
        }
    }
}
