// Stand-in for the client's microphone recorder (VoiceRecorder.Audio, outside code that can't be had):
// records the default microphone to a WAV file through NAudio's WaveInEvent and WaveFileWriter.
using System;
using NAudio.Wave;

namespace VoiceRecorder.Audio
{
    /// <summary>
    /// 麦克风录音（16 kHz、16 位、单声道 WAV）。Stop() 之后，文件关闭时发出 Stopped。
    /// </summary>
    public class AudioRecorder
    {
        private WaveInEvent waveIn;

        /// <summary>当前录音状态。</summary>
        public RecordingState RecordingState { get; private set; }

        /// <summary>录音已停止，文件已关闭。</summary>
        public event EventHandler Stopped;

        /// <summary>开始把默认麦克风录到 waveFileName。</summary>
        public void BeginRecording(string waveFileName)
        {
            this.Stop();
            var input = new WaveInEvent { WaveFormat = new WaveFormat(16000, 16, 1) };
            var writer = new WaveFileWriter(waveFileName, input.WaveFormat);
            input.DataAvailable += (s, e) => writer.Write(e.Buffer, 0, e.BytesRecorded);
            input.RecordingStopped += (s, e) =>
            {
                writer.Dispose();
                input.Dispose();
                if (this.waveIn == input)
                {
                    this.waveIn = null;
                    this.RecordingState = RecordingState.Stopped;
                }
                this.Stopped?.Invoke(this, EventArgs.Empty);
            };
            try
            {
                input.StartRecording();
            }
            catch
            {
                writer.Dispose();
                input.Dispose();
                throw;
            }
            this.waveIn = input;
            this.RecordingState = RecordingState.Recording;
        }

        /// <summary>停止录音；文件在 Stopped 发出前关闭。</summary>
        public void Stop()
        {
            if (this.RecordingState != RecordingState.Recording) return;
            this.RecordingState = RecordingState.Stopped;
            this.waveIn.StopRecording();
        }
    }
}
