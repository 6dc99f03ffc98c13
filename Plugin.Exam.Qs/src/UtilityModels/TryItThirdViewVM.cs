/*
 * Drives the third page of the walkthrough, where the learner hears a follow-reading prompt and
 * then the word before recording. LoadData must run first: it fills the bound text, sets the
 * starting visibility of the play, playing, record-background and word controls, and starts the
 * prompt. When the prompt stops, the word audio plays unless recording has begun, and when that
 * stops the play button returns. RecordPause switches the controls between recording and idle, and
 * LastPageCommand goes back to the second page through the callback from LoadData. All audio goes
 * through the shared GlobalUser.WavePlayer.
 */
using System;
using System.IO;
using ST.Common;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ST.Models.Score;
using System.Windows;
using Framework.Logging;

namespace Plugin.Exam.Qs.UtilityModels
{
    public class TryItThirdViewVM : ViewModelBase
    {
        Action<PageTypeEnum> ChangePageAction;
        string m_userAudioUrl;

        public void LoadData(Action<PageTypeEnum> callBack, PaperMispron paperMispron, string questContentAudio, string questContent, string userAudioUrl, RelayCommand<string> recordingCommand)
        {
            ChangePageAction = callBack;
            Word = questContent;
            WordAudio = questContentAudio;
            Mistaken = paperMispron.original_phonetic;
            Standard = paperMispron.target_phonetic;
            GuideText = paperMispron.guide_text;
            GuideAudio = paperMispron.guide_audio;
            RecordingCommand = recordingCommand;
            m_userAudioUrl = userAudioUrl;
            // In the starting state the play button shows, the playing indicator is collapsed, the
            // record background is hidden and recording is off. RecordingEnable must be false
            // here, or the prompt's stopped handler would skip the word audio.
            PlayLastBugleExample = Visibility.Visible;
            PlayingLastBugleExample = Visibility.Collapsed;
            RecordBackGroundVisible = Visibility.Hidden;
            PlayWordVisible = Visibility.Visible;
            RecordingEnable = false;
            PlayFollowReadTips();
        }

        #region 语音

        /// <summary>
        /// Starts at 1/5, and nothing in this class changes it.
        /// </summary>
        string _ProgressText = "1/5";
        public string ProgressText
        {
            get { return _ProgressText; }
            set
            {
                if (_ProgressText == value) return;
                _ProgressText = value;
                RaisePropertyChanged("ProgressText");
            }
        }

        Visibility _PlayWordVisible;
        public Visibility PlayWordVisible
        {
            get { return _PlayWordVisible; }
            set
            {
                if (_PlayWordVisible == value) return;
                _PlayWordVisible = value;
                RaisePropertyChanged("PlayWordVisible");
            }
        }

        // 播放上次错误发音
        Visibility _PlayLastBugleExample;
        public Visibility PlayLastBugleExample
        {
            get { return _PlayLastBugleExample; }
            set
            {
                if (_PlayLastBugleExample == value) return;
                _PlayLastBugleExample = value;
                RaisePropertyChanged("PlayLastBugleExample");
            }
        }

        // 播放上次错误发音
        Visibility _PlayingLastBugleExample;
        public Visibility PlayingLastBugleExample
        {
            get { return _PlayingLastBugleExample; }
            set
            {
                if (_PlayingLastBugleExample == value) return;
                _PlayingLastBugleExample = value;
                RaisePropertyChanged("PlayingLastBugleExample");
            }
        }

        Visibility _RecordBackGroundVisible;
        /// <summary>
        /// 正在录音时，整个区域可点击
        /// </summary>
        public Visibility RecordBackGroundVisible
        {
            get { return _RecordBackGroundVisible; }
            set
            {
                if (_RecordBackGroundVisible == value) return;
                _RecordBackGroundVisible = value;
                RaisePropertyChanged("RecordBackGroundVisible");
            }
        }

        /// <summary>
        /// Unlike most properties here, this setter and RecordingEnable's raise PropertyChanged on
        /// every assignment, even of the same value.
        /// </summary>
        Visibility _LastPageVisible;
        public Visibility LastPageVisible
        {
            get { return _LastPageVisible; }
            set
            {
                _LastPageVisible = value;
                RaisePropertyChanged("LastPageVisible");
            }
        }

        bool _RecordingEnable = false;
        /// <summary>
        /// 正在录音
        /// </summary>
        public bool RecordingEnable
        {
            get { return _RecordingEnable; }
            set
            {
                _RecordingEnable = value;
                RaisePropertyChanged("RecordingEnable");
            }
        }

        float _LastScore;
        public float LastScore
        {
            get { return _LastScore; }
            set
            {
                if (_LastScore == value) return;
                _LastScore = value;
                RaisePropertyChanged("LastScore");
            }
        }

        float _CurScore;
        public float CurScore
        {
            get { return _CurScore; }
            set
            {
                if (_CurScore == value) return;
                _CurScore = value;
                RaisePropertyChanged("CurScore");
            }
        }

        string _Word;
        /// <summary>
        /// 单词
        /// </summary>
        public string Word
        {
            get { return _Word; }
            set
            {
                if (_Word == value) return;
                _Word = value;
                RaisePropertyChanged("Word");
            }
        }

        string _WordAudio;
        /// <summary>
        /// 单词发音地址
        /// </summary>
        public string WordAudio
        {
            get { return _WordAudio; }
            set
            {
                if (_WordAudio == value) return;
                _WordAudio = value;
                RaisePropertyChanged("WordAudio");
            }
        }

        string _Mistaken;
        /// <summary>
        /// 错误发音
        /// </summary>
        public string Mistaken
        {
            get { return _Mistaken; }
            set
            {
                if (_Mistaken == value) return;
                _Mistaken = value;
                RaisePropertyChanged("Mistaken");
            }
        }

        string _Standard;
        /// <summary>
        /// 标准音
        /// </summary>
        public string Standard
        {
            get { return _Standard; }
            set
            {
                if (_Standard == value) return;
                _Standard = value;
                RaisePropertyChanged("Standard");
            }
        }

        string _GuideText;
        /// <summary>
        /// 小教学
        /// </summary>
        public string GuideText
        {
            get { return _GuideText; }
            set
            {
                if (_GuideText == value) return;
                _GuideText = value;
                RaisePropertyChanged("GuideText");
            }
        }

        string _GuideAudio;
        /// <summary>
        /// 讲解音频地址
        /// </summary>
        public string GuideAudio
        {
            get { return _GuideAudio; }
            set
            {
                if (_GuideAudio == value) return;
                _GuideAudio = value;
                RaisePropertyChanged("GuideAudio");
            }
        }

        RelayCommand<string> _RecordingCommand;
        /// <summary>
        /// 开始录音
        /// </summary>
        public RelayCommand<string> RecordingCommand
        {
            get { return _RecordingCommand; }
            set
            {
                if (_RecordingCommand == value) return;
                _RecordingCommand = value;
                RaisePropertyChanged("RecordingCommand");
            }
        }

        /// <summary>
        /// While recording, the background area shows and the last-page and word controls are
        /// hidden. When recording stops they return, and RecordingCommand becomes null, so a
        /// control bound to it has no command until LoadData supplies one again.
        /// </summary>
        public void RecordPause(bool isRecording)
        {
            RecordingEnable = isRecording;
            RecordBackGroundVisible = isRecording ? Visibility.Visible : Visibility.Hidden;
            LastPageVisible = isRecording ? Visibility.Hidden : Visibility.Visible;
            PlayWordVisible = isRecording ? Visibility.Hidden : Visibility.Visible;

            if (!isRecording)
            {
                RecordingCommand = null;
            }
        }

        RelayCommand<string> _PlayAudioCommand;
        /// <summary>
        /// 播放单词发音
        /// </summary>
        public RelayCommand<string> PlayAudioCommand
        {
            get
            {
                return _PlayAudioCommand ??
                       (_PlayAudioCommand = new RelayCommand<string>(s => { PlayWordAudio(); }));
            }
        }

        /// <summary>
        /// Swaps the play button for the playing indicator, reinitialises the shared player with
        /// the word audio, and subscribes OnPlayAudioStopped, which swaps them back.
        /// </summary>
        private void PlayWordAudio()
        {
            PlayLastBugleExample = Visibility.Collapsed;
            PlayingLastBugleExample = Visibility.Visible;
            MispronPopupModel.InitWavePlayer(WordAudio, false);
            GlobalUser.WavePlayer.PlaybackStopped += OnPlayAudioStopped;
            GlobalUser.WavePlayer.Play();
        }

        /// <summary>
        /// Restores the play button whether playback ended or failed, and logs any failure.
        /// </summary>
        protected virtual void OnPlayAudioStopped(object sender, NAudio.Wave.StoppedEventArgs e)
        {
            PlayLastBugleExample = Visibility.Visible;
            PlayingLastBugleExample = Visibility.Collapsed;
            if (e.Exception != null)
                Log4NetHelper.Error($"讲解播放失败{e.Exception.Message}");
        }

        private void PlayFollowReadTips()
        {
            // The prompt file is found under the application base directory in MispronPopupModel's
            // music folder.
            MispronPopupModel.InitWavePlayer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, MispronPopupModel.soundsPath.music, "FollowReadingTips.mp3"), true);
            GlobalUser.WavePlayer.PlaybackStopped += OnPlayTipsAudioStopped;
            GlobalUser.WavePlayer.Play();
        }

        /// <summary>
        /// Plays the word after the prompt. If recording began while the prompt played,
        /// RecordingEnable is true and the word is skipped, so it does not sound over the
        /// recording.
        /// </summary>
        protected virtual void OnPlayTipsAudioStopped(object sender, NAudio.Wave.StoppedEventArgs e)
        {
            if (e.Exception != null)
                Log4NetHelper.Error($"讲解播放失败{e.Exception.Message}");
            if (RecordingEnable)
            {
                return;
            }
            else
                this.PlayWordAudio();
        }

        RelayCommand<string> _LastPageCommand;
        public RelayCommand<string> LastPageCommand
        {
            get
            {
                // Created on first read; it asks the LoadData callback for the second page, and
                // does nothing if LoadData has not run.
                return _LastPageCommand ??
                       (_LastPageCommand = new RelayCommand<string>(s => { ChangePageAction?.Invoke(PageTypeEnum.Second); }));
            }
            set
            {
                if (_LastPageCommand == value) return;
                _LastPageCommand = value;
                RaisePropertyChanged("LastPageCommand");
            }
        }
        #endregion
    }
}
