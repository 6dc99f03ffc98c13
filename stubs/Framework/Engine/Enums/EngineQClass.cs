// Stand-in for the speech-scoring engine's question class (Framework.Engine.Enums, outside code that
// can't be had): the member the plug-in names.
namespace Framework.Engine.Enums
{
    /// <summary>评测题目分类。</summary>
    public enum EngineQClass
    {
        Business
    }
}
