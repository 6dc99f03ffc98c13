/*
 * Drives the first, listen-first page of the mispronunciation popup. Once loaded, it plays a fixed
 * chain of clips through the shared GlobalUser.WavePlayer and then asks its owner to move on to
 * the guide page. LoadData stores the word, its audio, the phonetic and guide data, the user's
 * recording location and the page-change callback, resets the bugle icons and starts the chain.
 * Each step builds a fresh player with MispronPopupModel.InitWavePlayer, attaches its own
 * PlaybackStopped handler and plays, and that handler starts the next step: first a prompt, then
 * the question audio, then a second prompt, then the user audio. Errors reported to a stop handler
 * are logged and do not stop the chain.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using NAudio.Wave;
using ST.Common;
using ST.Common.WebApi;
using ST.Models.Score;
using System;
using System.IO;
using System.Windows;

using static Framework.Logging.Log4NetHelper;

namespace Plugin.Exam.Qs.UtilityModels
{
    public class ListenFirstViewVM : ViewModelBase
    {
        /// <summary>
        /// Set by LoadData and called once user playback ends; the owning MispronPopupModel passes
        /// its LoadPage, so invoking it with Second swaps in the guide page.
        /// </summary>
        private Action<PageTypeEnum> ChangePageAction;
        /// <summary>
        /// Tried first as a local file path and, if that cannot be opened, as a file name on the
        /// media service; see PlayUserAudio.
        /// </summary>
        private string m_userAudioUrl;

        private string _ProgressText = "Listen carefully...";
        /// <summary>
        /// 进度文字
        /// </summary>
        public string ProgressText
        {
            get { return _ProgressText; }
            set
            {
                // Returning early on an equal value keeps bindings from receiving redundant
                // PropertyChanged notifications; every property below follows the same pattern.
                if (_ProgressText == value)
                {
                    return;
                }

                _ProgressText = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The two example bugle properties work as a pair: at rest the idle icon is Visible and
        /// the playing icon Collapsed, and they are swapped only while the question audio plays.
        /// </summary>
        private Visibility _PlayLastBugleExample = Visibility.Visible;
        /// <summary>
        /// 播放上次范例
        /// </summary>
        public Visibility PlayLastBugleExample
        {
            get { return _PlayLastBugleExample; }
            set
            {
                if (_PlayLastBugleExample == value)
                {
                    return;
                }

                _PlayLastBugleExample = value;
                RaisePropertyChanged();
            }
        }

        private Visibility _PlayingLastBugleExample;
        /// <summary>
        /// 范例播放中音频
        /// </summary>
        public Visibility PlayingLastBugleExample
        {
            get { return _PlayingLastBugleExample; }
            set
            {
                if (_PlayingLastBugleExample == value)
                {
                    return;
                }

                _PlayingLastBugleExample = value;
                RaisePropertyChanged();
            }
        }

        #region User Audio

        /// <summary>
        /// 播放用户上次范例
        /// </summary>
        private Visibility _PlayLastBugleUser;
        /// <summary>
        /// Play user audio
        /// </summary>
        public Visibility PlayLastBugleUser
        {
            // Paired with PlayingLastBugleUser in the same way; PlayUserAudio swaps them when user
            // playback starts and OnPlayUserAudioStopped swaps them back, including after a
            // failure.
            get { return _PlayLastBugleUser; }
            set
            {
                if (_PlayLastBugleUser == value)
                {
                    return;
                }

                _PlayLastBugleUser = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Playing user audio
        /// </summary>
        private Visibility _PlayingLastBugleUser;
        /// <summary>
        /// Playing user audio
        /// </summary>
        public Visibility PlayingLastBugleUser
        {
            get { return _PlayingLastBugleUser; }
            set
            {
                if (_PlayingLastBugleUser == value)
                {
                    return;
                }

                _PlayingLastBugleUser = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #region Last Score

        /// <summary>
        /// LastScore and CurScore are not assigned anywhere in this class; the result page gets its
        /// scores from MispronPopupModel instead.
        /// </summary>
        private float _LastScore;
        /// <summary>
        /// Last score
        /// </summary>
        public float LastScore
        {
            get { return _LastScore; }
            set
            {
                if (_LastScore == value)
                {
                    return;
                }

                _LastScore = value;
                RaisePropertyChanged();
            }
        }

        private float _CurScore;
        /// <summary>
        /// Cur score
        /// </summary>
        public float CurScore
        {
            get { return _CurScore; }
            set
            {
                if (_CurScore == value)
                {
                    return;
                }

                _CurScore = value;
                RaisePropertyChanged();
            }
        }

        #endregion
        #region 我的使用发音

        private string _Word;
        /// <summary>
        /// Word
        /// </summary>
        public string Word
        {
            get { return _Word; }
            set
            {
                if (_Word == value)
                {
                    return;
                }

                _Word = value;
                RaisePropertyChanged();
            }
        }

        private string _WordAudio;
        /// <summary>
        /// Word audio
        /// </summary>
        public string WordAudio
        {
            get { return _WordAudio; }
            set
            {
                if (_WordAudio == value)
                {
                    return;
                }

                _WordAudio = value;
                RaisePropertyChanged();
            }
        }

        private string _Mistaken;
        /// <summary>
        /// Mistaken phonetic
        /// </summary>
        public string Mistaken
        {
            get { return _Mistaken; }
            set
            {
                if (_Mistaken == value)
                {
                    return;
                }

                _Mistaken = value;
                RaisePropertyChanged();
            }
        }

        private string _Standard;
        /// <summary>
        /// Standard phonetic
        /// </summary>
        public string Standard
        {
            get { return _Standard; }
            set
            {
                if (_Standard == value)
                {
                    return;
                }

                _Standard = value;
                RaisePropertyChanged();
            }
        }

        private string _GuideText;
        /// <summary>
        /// Guide text
        /// </summary>
        public string GuideText
        {
            get { return _GuideText; }
            set
            {
                if (_GuideText == value)
                {
                    return;
                }

                _GuideText = value;
                RaisePropertyChanged();
            }
        }

        private string _GuideAudio;
        /// <summary>
        /// Guide Audio
        /// </summary>
        public string GuideAudio
        {
            get { return _GuideAudio; }
            set
            {
                if (_GuideAudio == value)
                {
                    return;
                }

                _GuideAudio = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Not created here: LoadData assigns whatever command the caller passes in.
        /// </summary>
        private RelayCommand<string> _RecordingCommand;
        /// <summary>
        /// Recording
        /// </summary>
        public RelayCommand<string> RecordingCommand
        {
            get { return _RecordingCommand; }
            set
            {
                if (_RecordingCommand == value)
                {
                    return;
                }

                _RecordingCommand = value;
                RaisePropertyChanged();
            }
        }

        private RelayCommand<string> _PlayAudioCommand;
        public RelayCommand<string> PlayAudioCommand
        {
            get
            {
                // Created lazily on first get and then reused; the string parameter is ignored,
                // and WordAudio is looked up in the local encrypted package because InitWavePlayer
                // is called without isFullPath.
                return _PlayAudioCommand = _PlayAudioCommand ?? new RelayCommand<string>(s =>
                {
                    MispronPopupModel.InitWavePlayer(WordAudio);
                    GlobalUser.WavePlayer.Play();
                });
            }
            set
            {
                if (_PlayAudioCommand == value)
                {
                    return;
                }
                _PlayAudioCommand = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// 初始化数据
        /// </summary>
        /// <param name="callBack"></param>
        /// <param name="paperMispron"></param>
        /// <param name="questContentAudio"></param>
        /// <param name="questContent"></param>
        /// <param name="userAudioUrl"></param>
        /// <param name="recordingCommand"></param>
        public void LoadData(Action<PageTypeEnum> callBack, PaperMispron paperMispron, string questContentAudio, string questContent,
            string userAudioUrl, RelayCommand<string> recordingCommand)
        {
            // Fields are filled before the visibility reset and the playback start, because the
            // playback chain reads WordAudio, m_userAudioUrl and ChangePageAction from them.
            ChangePageAction = callBack;
            Word = questContent;
            WordAudio = questContentAudio;
            // paperMispron must not be null; its four fields feed the phonetic and guide bindings.
            Mistaken = paperMispron.original_phonetic;
            Standard = paperMispron.target_phonetic;
            GuideText = paperMispron.guide_text;
            GuideAudio = paperMispron.guide_audio;
            RecordingCommand = recordingCommand;
            m_userAudioUrl = userAudioUrl;

            // Both bugle pairs start idle, so loading again shows no leftover playing state.
            PlayLastBugleUser = Visibility.Visible;
            PlayingLastBugleUser = Visibility.Collapsed;
            PlayLastBugleExample = Visibility.Visible;
            PlayingLastBugleExample = Visibility.Collapsed;
            // Starts the chain at once; WaveOut.Play does not block, so LoadData returns while the
            // prompt is still playing.
            PlayListenCarefully();
        }

        /// <summary>
        /// 播放注意听
        /// </summary>
        private void PlayListenCarefully()
        {
            // The prompt ships with the program under Res\Sound, so it is loaded as a full path
            // rather than from the paper package.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Res", "Sound", "Listen_carefully.mp3");
            MispronPopupModel.InitWavePlayer(path, true);
            // The handler is attached to the new player InitWavePlayer has just stored, after
            // InitWavePlayer's own dispose handler, so it runs once when that player finishes and
            // never needs detaching.
            GlobalUser.WavePlayer.PlaybackStopped += OnPlayListenCarefullyStopped;
            GlobalUser.WavePlayer.Play();
        }

        protected virtual void OnPlayListenCarefullyStopped(object sender, StoppedEventArgs e)
        {
            if (e.Exception != null)
            {
                Error($"Error to playing audio:{e.Exception.Message}");
            }
                // Even when the prompt failed, the example bugle switches to its playing icon and
                // the question audio starts.
                PlayLastBugleExample = Visibility.Collapsed;
                PlayingLastBugleExample = Visibility.Visible;
                PlayQuestionAudio();
        }

        /// <summary>
        /// Play question audio
        /// </summary>
        private void PlayQuestionAudio()
        {
            // WordAudio is resolved inside the local package; if no file is found, InitWavePlayer
            // throws here.
            MispronPopupModel.InitWavePlayer(WordAudio);
            GlobalUser.WavePlayer.PlaybackStopped += OnPlayQuestionAudioStopped;
            GlobalUser.WavePlayer.Play();
        }

        protected virtual void OnPlayQuestionAudioStopped(object sender, StoppedEventArgs e)
        {
            // Icons are reset before the error check, so the example bugle returns to idle whether
            // playback ended normally or with an error.
            PlayLastBugleExample = Visibility.Visible;
            PlayingLastBugleExample = Visibility.Collapsed;

            if (e.Exception != null)
            {
                Error($"Error to playing audio:{e.Exception.Message}");
            }

            PlayYourAudioIs();
        }

        /// <summary>
        /// 播放你的发音
        /// </summary>
        private void PlayYourAudioIs()
        {
            // Same pattern as the first prompt: a bundled clip loaded by full path.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Res", "Sound", "Your_pronunciation_is.mp3");
            MispronPopupModel.InitWavePlayer(path, true);
            GlobalUser.WavePlayer.PlaybackStopped += OnPlayYourAudioIsStopped;
            GlobalUser.WavePlayer.Play();
        }

        protected virtual void OnPlayYourAudioIsStopped(object sender, StoppedEventArgs e)
        {
            if (e.Exception != null)
            {
                Error($"Error to playing audio:{e.Exception.Message}");
            }

            // User playback follows regardless of any prompt error.
            PlayUserAudio();
        }

        /// <summary>
        /// User readon audio
        /// </summary>
        private void PlayUserAudio()
        {
            // The first attempt treats m_userAudioUrl as a local path; AudioFileReader inside
            // InitWavePlayer throws if it cannot open it, and control moves to the catch block.
            try
            {
                // The playing icon is shown before loading, so the user sees the playing state
                // during either attempt.
                PlayLastBugleUser = Visibility.Collapsed;
                PlayingLastBugleUser = Visibility.Visible;
                MispronPopupModel.InitWavePlayer(m_userAudioUrl, true);
                GlobalUser.WavePlayer.PlaybackStopped += OnPlayUserAudioStopped;
                GlobalUser.WavePlayer.Play();
            }
            catch
            {
                // If the server attempt also fails, its error goes to the stop handler, which
                // resets the user bugle, logs it and moves on to the guide page.
                MediaFoundationReader reader = null;
                try
                {
                    string url = string.Empty;
                    // By now InitWavePlayer has already replaced GlobalUser.WavePlayer with a
                    // fresh, uninitialised WaveOut, and it is that player which is stopped and
                    // disposed here.
                    GlobalUser.WavePlayer?.Stop();
                    GlobalUser.WavePlayer?.Dispose();

                    // Need to new player
                    GlobalUser.WavePlayer = new WaveOut();

                    // ToLower makes the match case-insensitive: a name such as Rec_CONVERTED.mp3
                    // goes to the public voice endpoint as a query value, while any other name
                    // goes through WebApiProxy.GetRedirectUrl to obtain the address to stream
                    // from.
                    if (m_userAudioUrl.ToLower().Contains("_converted"))
                    {
                        url = "https://media.example/Public/NoAuth/Voice/Index?fileName=" + m_userAudioUrl;
                    }
                    else {
                        url = WebApiProxy.GetRedirectUrl("https://media.example/api/mediaservice/" + m_userAudioUrl);
                    }
                    // MediaFoundationReader streams the remote audio; it is kept in a local
                    // variable so the catch block can dispose it if Init or Play fails.
                    reader = new MediaFoundationReader(url);
                    GlobalUser.WavePlayer.Init(reader);
                    // The handlers are attached only after Init succeeds; the reader is released
                    // when playback stops.
                    GlobalUser.WavePlayer.PlaybackStopped += (s, e) => reader.Dispose();
                    GlobalUser.WavePlayer.PlaybackStopped += OnPlayUserAudioStopped;
                    GlobalUser.WavePlayer.Play();
                }
                catch (Exception ex)
                {
                    reader?.Dispose();
                    // Called directly with the exception, so the failure is logged and the popup
                    // still moves on, as if playback had stopped.
                    OnPlayUserAudioStopped(this, new StoppedEventArgs(ex));
                }
            }
        }

        protected virtual void OnPlayUserAudioStopped(object sender, StoppedEventArgs e)
        {
            // Runs alike for a normal end, an error end and the direct call from the fallback
            // path.
            PlayLastBugleUser = Visibility.Visible;
            PlayingLastBugleUser = Visibility.Collapsed;

            if (e.Exception != null)
            {
                Error($"Error to playing audio:{e.Exception.Message}");
            }

            // Last step of the chain: it hands control back to the owner, and does nothing if
            // LoadData was never called.
            ChangePageAction?.Invoke(PageTypeEnum.Second);
        }
    }
}
