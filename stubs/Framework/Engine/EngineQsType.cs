// Stand-in for the speech-scoring engine's question kinds (Framework.Engine, outside code that can't be
// had): the members the plug-in names.
namespace Framework.Engine
{
    /// <summary>评分请求的题目类别。</summary>
    public enum EngineQsType
    {
        Undefined,
        Unset,
        ListenWord,
        Narrate,
        PhoneticLearn,
        RIEU,
        Realtime,
        ReciteWord,
        SoundMark,
        SpokenOral,
        SyncReciteWords,
        Type_Input_Qs_Read_Sentense_Single,
        WordEbbinghaus,
        WordWrite,
        onePagePred,
        八十八题
    }
}
