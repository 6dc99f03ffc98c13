/*
 * View-model for the practice page where the learner hears a word and records it for scoring.
 * LoadData stores the page-change callback and the word's phonetic and guide data, resets the
 * controls, then plays a spoken prompt. When that prompt stops, the word's audio is fetched and
 * played unless recording has begun. RecordingCommand toggles recording, and a finished take goes
 * to the scoring engine. Its overall score is handed to the host together with a request for the
 * third page. LastPageCommand returns to the first page.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using System.Windows.Threading;
using System.Windows;
using System.IO;
using ST.Common;
using ST.Common.ToolsHelper;
using ST.Common.ScoreX;
using Framework.Logging;

using Framework.Engine;
using Framework.Engine.Enums;
using Framework.Engine.Models;
using ST.Models.Score;
using ST.Common.WebApi;
using ST.Models.Api;
using Newtonsoft.Json;


namespace Plugin.Exam.Qs.UtilityModels
{
    public class TryItSecondViewVM : ViewModelBase
    {
        #region 
        /// <summary>
        /// Set in LoadData. It is used to move to page Third with the score, or back to page first
        /// with 0.
        /// </summary>
        private Action<PageTypeEnum, float> ChangePageAction;
        #endregion 
        #region Fileds
        /// <summary>
        /// Set when recording starts and cleared only in OnScoreCallBack, so it stays true from the
        /// press until scoring returns. RecordingCommand reads it to choose between stopping and
        /// starting.
        /// </summary>
        private bool m_isRecorderbusy = false;
        #region 
        private Visibility _PlayWordVisible = Visibility.Visible;
        private Visibility _PlayLastBugleExample = Visibility.Visible;
        private Visibility _PlayingLastBugleExample;
        private Visibility _RecordBackGroundVisible;
        private Visibility _LastPageVisible = Visibility.Visible;
        private bool _RecordingEnable;
        private string _ProgressText = "0";
        #endregion 
        #region 
        private float _LastScore;
        private float _CurScore;

        #endregion 
        #region 
        private string _Word;
        private string _Mistaken;
        private string _Standard;
        private string _GuideText;
        private string _GuideAudio;
        #endregion 

        #endregion
        #region constructure
        public TryItSecondViewVM()
        {

        }
        #endregion
        #region Methods
        /// <summary>
        /// Can be called again for a new word; each call overwrites the word data and puts the
        /// controls back into the idle state.
        /// </summary>
        public void LoadData(Action<PageTypeEnum, float> callBack, PaperMispron paperMispron, string questContent)
        {
            this.ChangePageAction = callBack;
            this.Word = questContent;
            this.Mistaken = paperMispron.original_phonetic;
            this.Standard = paperMispron.target_phonetic;
            this.GuideText = paperMispron.guide_text;
            this.GuideAudio = paperMispron.guide_audio;
            // Idle state: bugle shown, playing indicator collapsed, record glow hidden and the
            // play-word button shown.
            this.PlayLastBugleExample = Visibility.Visible;
            this.PlayingLastBugleExample = Visibility.Collapsed;
            this.RecordBackGroundVisible = Visibility.Hidden;
            this.PlayWordVisible = Visibility.Visible;
            // Kept false so the prompt's stop handler goes on to play the word audio.
            this.RecordingEnable = false;
            // Called last so the controls are reset before any audio starts.
            this.PlayFollowReadTips();
        }
        //播报“跟读单词”
        private void PlayFollowReadTips()
        {
            string strTips = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Audios", "followreadwords.mp3");
            MispronPopupModel.InitWavePlayer(strTips, true);
            // Subscribed on the shared player; the handler runs when the prompt stops and decides
            // whether the word plays next.
            GlobalUser.WavePlayer.PlaybackStopped += this.OnPlayTipsAudioStopped;//调用完播放音频的方法(再次播放误发音的音频)
            GlobalUser.WavePlayer.Play();
        }

        protected virtual void OnPlayTipsAudioStopped(object sender, NAudio.Wave.StoppedEventArgs e)
        {
            // A playback error is only logged; the handler still goes on to play the word audio
            // unless recording is active.
            if (e.Exception != null)
            {
                Log4NetHelper.Error(string.Format("播放跟读引导音频:{0}", e.Exception.Message));
            }
            if (this.RecordingEnable)//若已开始录音，不再播放单词音频
            {
                return;
            }
            this.PlayWordAudio();
        }

        #region 录音文件结束
        private void OnRecordFinished(string waveFileFullPath)
        {
            // Restores the idle controls and RecordingEnable before scoring starts;
            // m_isRecorderbusy stays set until OnScoreCallBack.
            this.RecordPause(false);
            var p = new EngineStartUpSingleParameter
            {
                EType = Framework.Engine.Constant.EngineMode.ChineseSentence,
                QsClass = EngineQClass.Business,
                Precision = 1,
                Scale = 100,
                RefText = ConvertHelper.Zh2En(ConvertHelper.ToDBC(this.Word)),//题干
                paragraph_need_word_score = 1, getParam = 1, attachAudioUrl = 1
            };
            // OnScoreCallBack receives the result, and the page changes only from there.
            ScoreHelper.Instance.StartScore(p, waveFileFullPath, this.OnScoreCallBack);

        }
        #endregion
        #region 评测完成                  
        /// <summary>
        /// Final step of a take: it clears the busy flag so the next RecordingCommand press starts
        /// a new recording, then hands the score on.
        /// </summary>
        private void OnScoreCallBack(ScoreRoot scoreRoot)
        {
            this.m_isRecorderbusy = false;
            float score = 0;
            // A null root or a null result leaves the score at 0, so a failed evaluation still
            // moves on to page Third, with 0.
            if (scoreRoot != null)
            {
                if (scoreRoot.result != null)
                {
                    score = scoreRoot.result.overall;
                }
            }
            // Null-safe: without a callback the score is dropped and the page stays.
            ChangePageAction?.Invoke(PageTypeEnum.Third, score);
        }
        #endregion
        #endregion
        #region 
        public string ProgressText
        {
            get { return _ProgressText; }
            set
            {
                if (_ProgressText == value) { return; }
                _ProgressText = value;
                RaisePropertyChanged("ProgressText");
            }
        }
        public Visibility PlayWordVisible
        {
            get { return _PlayWordVisible; }
            set
            {
                if (_PlayWordVisible == value) { return; }
                _PlayWordVisible = value;
                RaisePropertyChanged("PlayWordVisible");
            }
        }
        public Visibility PlayLastBugleExample
        {
            get { return _PlayLastBugleExample; }
            set
            {
                if (_PlayLastBugleExample == value) { return; }
                _PlayLastBugleExample = value;
                RaisePropertyChanged("PlayLastBugleExample");
            }
        }
        public Visibility PlayingLastBugleExample
        {
            get { return _PlayingLastBugleExample; }
            set
            {
                if (_PlayingLastBugleExample == value) { return; }
                _PlayingLastBugleExample = value;
                RaisePropertyChanged("PlayingLastBugleExample");
            }
        }
        public Visibility RecordBackGroundVisible
        {
            get { return _RecordBackGroundVisible; }
            set
            {
                if (_RecordBackGroundVisible == value) { return; }
                _RecordBackGroundVisible = value;
                RaisePropertyChanged("RecordBackGroundVisible");
            }
        }
        public Visibility LastPageVisible
        {
            get { return _LastPageVisible; }
            set
            {
                // No equality check here or in RecordingEnable, so RecordPause notifies on every
                // call.
                _LastPageVisible = value;
                RaisePropertyChanged("LastPageVisible");
            }
        }


        public bool RecordingEnable
        {
            get { return _RecordingEnable; }
            set
            {
                _RecordingEnable = value;
                RaisePropertyChanged("RecordingEnable");
            }
        }
        public float LastScore
        {
            get { return _LastScore; }
            set
            {
                if (_LastScore == value) { return; }
                _LastScore = value;
                RaisePropertyChanged("LastScore");
            }
        }
        public float CurScore
        {
            get { return _CurScore; }
            set
            {
                if (_CurScore == value) { return; }
                _CurScore = value;
                RaisePropertyChanged("CurScore");
            }
        }
        public string Word
        {
            get { return _Word; }
            set
            {
                if (_Word == value) { return; }
                _Word = value;
                RaisePropertyChanged("Word");
                // WordTrimended is computed from Word, so it is notified here as well.
                RaisePropertyChanged("WordTrimended");
            }
        }
        public string WordTrimended
        {
            get { return ConvertHelper.TrimEndPunctuation(this.Word); }
        }
        public string Mistaken
        {
            get { return _Mistaken; }
            set
            {
                if (_Mistaken == value) { return; }
                _Mistaken = value;
                RaisePropertyChanged("Mistaken");
            }
        }
        public string Standard
        {
            get { return _Standard; }
            set
            {
                if (_Standard == value) { return; }
                _Standard = value;
                RaisePropertyChanged("Standard");
            }
        }
        public string GuideText
        {
            get { return _GuideText; }
            set
            {
                if (_GuideText == value) { return; }
                _GuideText = value;
                RaisePropertyChanged("GuideText");
            }
        }
        public string GuideAudio
        {
            get { return _GuideAudio; }
            set
            {
                if (_GuideAudio == value) { return; }
                _GuideAudio = value;
                RaisePropertyChanged("GuideAudio");
            }
        }
        #endregion
        #region Commands

        #region 
        public void RecordPause(bool isRecording)
        {
            RecordingEnable = isRecording;
            // Both true and false set all four values. Recording shows the glow and hides the
            // previous-page and play-word buttons; idle reverses each of these.
            RecordBackGroundVisible = isRecording == true ? Visibility.Visible : Visibility.Hidden;//按钮是否闪烁
            LastPageVisible = isRecording == true ? Visibility.Hidden : Visibility.Visible;//上一步按钮的隐藏与显示
            PlayWordVisible = isRecording == true ? Visibility.Hidden : Visibility.Visible;
        }

        #region RecordingCommand
        private RelayCommand<string> _RecordingCommand;

        /// <summary>
        /// Gets the RecordingCommand.
        /// </summary>
        public RelayCommand<string> RecordingCommand
        {
            get
            {
                return _RecordingCommand
                        ?? (_RecordingCommand = new RelayCommand<string>(
                                              param =>
                                              {
                                                  // A press while busy stops the recorder and drops
                                                  // the shared reference, but the busy flag itself
                                                  // stays set.
                                                  if (m_isRecorderbusy)
                                                  {
                                                      GlobalUser.Recorder?.Stop();
                                                      // After this, a further stop press finds null and
                                                      // the ?. call does nothing.
                                                      GlobalUser.Recorder = null;
                                                      this.RecordPause(false);
                                                  }
                                                  else
                                                  {
                                                      // The flag and controls change before StartRecord,
                                                      // so a second press during recording takes the stop
                                                      // branch.
                                                      m_isRecorderbusy = true;
                                                      this.RecordPause(true);
                                                      // OnRecordFinished later receives the full path of
                                                      // the recorded wave file.
                                                      AudioMediaHelper.Instance.StartRecord(this.OnRecordFinished, 3);
                                                  }
                                              }));
            }
        }
        #endregion RecordingCommand

        #endregion
        #region PlayAudioCommand
        private RelayCommand<string> _PlayAudioCommand;

        /// <summary>
        /// Gets the PlayAudioCommand.
        /// </summary>
        public RelayCommand<string> PlayAudioCommand
        {
            get
            {
                return _PlayAudioCommand
                        ?? (_PlayAudioCommand = new RelayCommand<string>(
                                              param =>
                                              {
                                                  // Same path as after the prompt: fetch the audio
                                                  // address, then play it.
                                                  this.PlayWordAudio();
                                              }));
            }
        }

        /// <summary>
        /// Fetches the word audio address off the UI thread, then switches back to the dispatcher
        /// because the visibility properties are bound. If the request fails (retCode not 0),
        /// wordAudio stays empty and the player resets the bugle at once.
        /// </summary>
        private void PlayWordAudio()
        {
            string wordAudio = string.Empty;
            // wordAudio is written in the first task and read in the continuation, which starts
            // only after that task ends, so the continuation sees the fetched value.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
             {
                 RespCode respCode = WebApiProxy.GetHtmlRespInfo<GetWordAudioModel>(new GetWordAudioModel() { w = this.Word }, ApiType.翻译, string.Empty, WebApiProxy.ClientSource.客户端来源);
                 // A null response also leaves the address empty, through the ?. check.
                 wordAudio = respCode?.retCode == 0 ? respCode.retData : string.Empty;
             }).ContinueWith(t =>
             {
                 // ContinueWith without options also runs if the request task faulted; wordAudio
                 // is then still empty.
                 Application.Current.Dispatcher.Invoke(new Action(() =>
                 {
                     // Swaps the bugle for the playing indicator; OnPlayWordAudioStoped swaps them
                     // back when playback ends.
                     this.PlayLastBugleExample = Visibility.Collapsed;
                     this.PlayingLastBugleExample = Visibility.Visible;
                     //基础页面的播放音频有限制:如果当前有音频在播放，会停止之前的播放在播放当前音频
                     AudoiPlayHelper.Instance.PlayNetAudio(wordAudio, () =>
                     {
                         this.OnPlayWordAudioStoped();
                     });

                 }));
             });
        }
        private void OnPlayWordAudioStoped()
        {
            // Restores the same idle pair that LoadData sets.
            this.PlayLastBugleExample = Visibility.Visible;
            this.PlayingLastBugleExample = Visibility.Collapsed;
        }
        #endregion
        #region LastPageCommand
        private RelayCommand<string> _LastPageCommand;

        /// <summary>
        /// Gets the LastPageCommand.
        /// </summary>
        public RelayCommand<string> LastPageCommand
        {
            get
            {
                // Created on first read and cached; assigning through the setter replaces the
                // cached command and notifies bindings.
                return _LastPageCommand
                        ?? (_LastPageCommand = new RelayCommand<string>(
                                              param =>
                                              {
                                                  ChangePageAction?.Invoke(PageTypeEnum.first, 0);
                                              }));
            }
            set
            {
                if (_LastPageCommand == value) { return; }
                _LastPageCommand = value;
                RaisePropertyChanged("LastPageCommand");
            }
        }
        #endregion LastPageCommand
        #endregion Commands
    }
}
