/*
 * Records audio to a new temporary WAV file for a fixed time. Each StartRecord creates a fresh
 * recorder, publishes it as GlobalUser.Recorder and arms a one-shot timer that stops it. The
 * recorder's Stopped event disposes the timer and hands the file path to the caller's callback.
 */
using System;
using System.IO;
using System.Threading;
using Framework.Logging;
using VoiceRecorder.Audio;

namespace ST.Common
{
    /// <summary>
    /// 定时录音：用新的录音机（同时作为 GlobalUser.Recorder）录制指定秒数，结束后回调 WAV 文件路径。
    /// </summary>
    public class AudioMediaHelper
    {
        private static readonly AudioMediaHelper _instance = new AudioMediaHelper();

        public static AudioMediaHelper Instance
        {
            get { return _instance; }
        }

        private AudioRecorder m_recorder;

        /// <summary>
        /// 开始录音，seconds 秒后停止并以 WAV 路径调用 onFinished；正在录音时再次调用则提前停止。
        /// </summary>
        public void StartRecord(Action<string> onFinished, int seconds)
        {
            // A call made during recording stops it early and returns; the earlier call's
            // onFinished still receives its file, and this call's callback is never used.
            if (m_recorder != null && m_recorder.RecordingState == RecordingState.Recording)
            {
                m_recorder.Stop();
                return;
            }
            try
            {
                string waveFileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
                var recorder = new AudioRecorder();
                var timer = new Timer(_ => recorder.Stop());
                recorder.Stopped += (s, e) =>
                {
                    timer.Dispose();
                    onFinished?.Invoke(waveFileName);
                };
                m_recorder = recorder;
                GlobalUser.Recorder = recorder;
                recorder.BeginRecording(waveFileName);
                // The timer is armed only after recording has begun and fires once after seconds *
                // 1000 ms; for example, 30 seconds gives 30000 ms.
                timer.Change(seconds * 1000, Timeout.Infinite);
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("录音异常", ex);
            }
        }
    }
}
