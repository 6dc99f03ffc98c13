// Stand-in for the client's microphone recorder library (VoiceRecorder.Audio, outside code that can't
// be had): the recorder's state.
namespace VoiceRecorder.Audio
{
    /// <summary>录音状态。</summary>
    public enum RecordingState
    {
        Stopped,
        Recording
    }
}
