/*
 * Builds the first step of a pronunciation correction popup. It shows the word split into spelling
 * units and phonemes, coloring the unit and phoneme at the flagged offset red. It then plays a
 * guidance recording, and when that recording stops or cannot be opened it asks its owner to
 * switch to the second page. LoadData is the entry point: it stores the callback and the diagnosis
 * fields before drawing the panels and starting playback, because both read them. Audio goes
 * through the shared GlobalUser.WavePlayer, which this class stops, replaces and subscribes to, so
 * whatever that player was playing is cut off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using Plugin.Exam.Qs.View.SentencesDiagnosis;
using ST.Common.ToolsHelper;
using Framework.Logging;
using ST.Common;
using System.Text.RegularExpressions;
using ST.Common.WebApi;
using NAudio.Wave;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using Plugin.Exam.Qs.Common;

namespace Plugin.Exam.Qs.UtilityModels
{
    public class GuideFirstViewVM : ViewModelBase
    {
        /// <summary>
        /// Page-switch callback supplied by the owner. The stopped handler calls it with the second
        /// page, so it has to be set before playback starts.
        /// </summary>
        Action<PageTypeEnum> ChangePageAction;
        string m_userAudioUrl;
        private GuideFirstView m_view;
        /// <summary>
        /// Working instance of the diagnosed word. BindUserAnswerPhonetic inserts stress marker
        /// entries into its phonemes list.
        /// </summary>
        private ST.Models.Score.WordsItem m_wordsItem;
        /// <summary>
        /// Position of the flagged spelling unit and phoneme, taken from PredOffset. Both panels
        /// compare their loop positions against it to choose the red color.
        /// </summary>
        private int m_offset;

        public GuideFirstViewVM(GuideFirstView view, ST.Models.Score.WordsItem wordsItem)
        {
            this.m_view = view;
            // Keeps the result of a JSON round trip of the item rather than the passed reference,
            // and the later marker insertions are made on this object.
            m_wordsItem = JsonHelper.FromJson<ST.Models.Score.WordsItem>(JsonHelper.ToJson(wordsItem));
        }

        /// <summary>
        /// Fills the bound properties from the diagnosis, draws the word panels, then starts the
        /// guidance audio. m_offset must be set before the panels are built, and GuideAudio before
        /// PlayGuidAudio reads it. MisSentencesPopupModel passes empty strings for both audio
        /// arguments and a null recording command.
        /// </summary>
        public void LoadData(Action<PageTypeEnum> callBack, ST.Models.Score.PaperMispron paperMispron, string questContentAudio, string questContent, string userAudioUrl, RelayCommand<string> recordingCommand)
        {
            // Stored first so that a stopped event from the playback started below can reach the
            // owner.
            ChangePageAction = callBack;
            Word = questContent;
            WordAudio = questContentAudio;
            this.Mistaken = paperMispron.original_phonetic;
            this.Standard = paperMispron.target_phonetic;
            GuideText = paperMispron.guide_text;
            GuideAudio = paperMispron.guide_audio;
            m_offset = paperMispron.PredOffset;
            m_userAudioUrl = userAudioUrl;
            RecordingCommand = recordingCommand;
            BindUserAnswerContent();
            PlayGuidAudio();
        }

        /// <summary>
        /// 绑定用户做题答案
        /// </summary>
        private void BindUserAnswerContent()
        {
            try
            {
                // Existing content is removed so that a repeated call does not stack a second
                // panel.
                m_view.WordContent.Children.Clear();
                System.Windows.Controls.WrapPanel wrapPanel = new System.Windows.Controls.WrapPanel();
                System.Windows.Controls.TextBlock textBlock = new System.Windows.Controls.TextBlock();
                // Draws one TextBlock per spelling unit with digits stripped, so a spell of "a1"
                // shows as "a". Only index m_offset is red; with m_offset 2 that is the third
                // unit.
                for (int i = 0; i < m_wordsItem.phonics.Count; i++)
                {
                    textBlock = new System.Windows.Controls.TextBlock();
                    textBlock.Text = Regex.Replace(m_wordsItem.phonics[i].spell, "[0-9]+", "", RegexOptions.IgnoreCase);
                    if (i == m_offset)
                    {
                        textBlock.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#f15b6c"));
                    }
                    else
                    {
                        textBlock.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#333333"));
                    }

                    textBlock.FontSize = 28;
                    wrapPanel.Children.Add(textBlock);
                }
                m_view.WordContent.Children.Add(wrapPanel);
                // Reached only after the spelling panel has been added, so an exception earlier in
                // this method skips the phoneme panel. Errors inside BindUserAnswerPhonetic are
                // caught and logged there.
                BindUserAnswerPhonetic();
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error(ex);
            }
        }
        /// <summary>
        /// 绑定用户做题音标答案
        /// </summary>
        private void BindUserAnswerPhonetic()
        {
            try
            {
                m_view.PhoneticContent.Children.Clear();
                System.Windows.Controls.WrapPanel wrapPanel = new System.Windows.Controls.WrapPanel();
                System.Windows.Controls.TextBlock textBlock = new System.Windows.Controls.TextBlock();
                textBlock.Text = "/";
                textBlock.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#d2d2d2"));
                textBlock.FontSize = 16;
                wrapPanel.Children.Add(textBlock);
                // Snapshot of the phoneme strings taken before any markers are inserted. It is
                // used below to tell real phonemes apart from the inserted markers.
                List<string> list = m_wordsItem.phonemes.Select(p => p.phoneme).ToList();
                // Each stress entry with a non-zero ref_stress becomes a marker (Accent for 1,
                // Accent2 otherwise), inserted before the phoneme at phoneme_offset and copying
                // that phoneme's pronunciation. Inserting from the highest offset down keeps the
                // lower offsets valid: [a,b,c] with stress at 0 and 2 becomes [a,b,M,c] and then
                // [M,a,b,M,c].
                if (m_wordsItem.scores != null && m_wordsItem.scores.stress != null)
                {
                    foreach (var item in m_wordsItem.scores.stress.Where(x => x.ref_stress != 0).OrderByDescending(x => x.phoneme_offset).ToList())
                    {
                        ST.Models.Score.Phonemes p = new ST.Models.Score.Phonemes();
                        p.phoneme = item.ref_stress == 1 ? CommonPublicConfig.Accent : CommonPublicConfig.Accent2;
                        p.pronunciation = m_wordsItem.phonemes[item.phoneme_offset].pronunciation;
                        m_wordsItem.phonemes.Insert(item.phoneme_offset, p);
                    }
                }
                // pIndex advances only for entries found in the snapshot, so a marker shares the
                // index of the phoneme after it. With [a,M,b,c] and m_offset 1, both M and b are
                // drawn red.
                int pIndex = 0;
                for (int i = 0; i < m_wordsItem.phonemes.Count; i++)
                {
                    textBlock = new System.Windows.Controls.TextBlock();
                    textBlock.Text = Regex.Replace(m_wordsItem.phonemes[i].phoneme, "[0-9]+", "", RegexOptions.IgnoreCase);
                    if (pIndex == m_offset)
                    {
                        textBlock.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#f15b6c"));
                    }
                    else
                    {
                        textBlock.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#333333"));
                    }
                    textBlock.FontSize = 16;
                    wrapPanel.Children.Add(textBlock);
                    if (list.Contains(m_wordsItem.phonemes[i].phoneme))
                    {
                        pIndex++;
                    }
                }
                // Closing slash, in the same light grey as the opening one.
                textBlock = new System.Windows.Controls.TextBlock();
                textBlock.Text = "/";
                textBlock.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#d2d2d2"));
                textBlock.FontSize = 16;
                wrapPanel.Children.Add(textBlock);
                m_view.PhoneticContent.Children.Add(wrapPanel);
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error(ex);
            }
        }



        /// <summary>
        /// Score properties that raise PropertyChanged only when the new value differs from the
        /// stored one.
        /// </summary>
        private float _LastScore;
        public float LastScore
        {
            get
            {
                return _LastScore;
            }
            set
            {
                if (_LastScore != value)
                {
                    _LastScore = value;
                    RaisePropertyChanged("LastScore");
                }
            }
        }


        private float _CurScore;
        public float CurScore
        {
            get
            {
                return _CurScore;
            }
            set
            {
                if (_CurScore != value)
                {
                    _CurScore = value;
                    RaisePropertyChanged("CurScore");
                }
            }
        }


        private string _Word;

        public string Word
        {
            get { return _Word; }
            set
            {
                if (_Word != value)
                {
                    _Word = value;
                    RaisePropertyChanged("Word");
                }
            }
        }
        private string _WordAudio;

        public string WordAudio
        {
            get { return _WordAudio; }
            set
            {
                if (_WordAudio != value)
                {
                    _WordAudio = value;
                    RaisePropertyChanged("WordAudio");
                }
            }
        }
        /// <summary>
        /// Mistaken and Standard receive original_phonetic and target_phonetic from the diagnosis
        /// for binding.
        /// </summary>
        private string _Mistaken;

        public string Mistaken
        {
            get { return _Mistaken; }
            set
            {
                if (_Mistaken != value)
                {
                    _Mistaken = value;
                    RaisePropertyChanged("Mistaken");
                }
            }
        }
        private string _Standard;

        public string Standard
        {
            get { return _Standard; }
            set
            {
                if (_Standard != value)
                {
                    _Standard = value;
                    RaisePropertyChanged("Standard");
                }
            }
        }
        private string _GuideText;

        public string GuideText
        {
            get { return _GuideText; }
            set
            {
                if (_GuideText != value)
                {
                    _GuideText = value;
                    RaisePropertyChanged("GuideText");
                }
            }
        }
        private string _GuideAudio;

        public string GuideAudio
        {
            get { return _GuideAudio; }
            set
            {
                if (_GuideAudio != value)
                {
                    _GuideAudio = value;
                    RaisePropertyChanged("GuideAudio");
                }
            }
        }

        /// <summary>
        /// Recording command supplied by the owner through LoadData. It can be null, because the
        /// popup model passes null.
        /// </summary>
        private RelayCommand<string> _RecordingCommand;

        public RelayCommand<string> RecordingCommand
        {
            get { return _RecordingCommand; }
            set
            {
                if (_RecordingCommand != value)
                {
                    _RecordingCommand = value;
                    RaisePropertyChanged("RecordingCommand");
                }
            }
        }
        private RelayCommand<string> _PlayAudioCommand;

        public RelayCommand<string> PlayAudioCommand
        {
            get
            {
                // Created on first read. Each execution loads WordAudio into the shared player
                // through MispronPopupModel.InitWavePlayer and starts it.
                return _PlayAudioCommand ?? (_PlayAudioCommand = new RelayCommand<string>(
                    (s) =>
                    {
                        MispronPopupModel.InitWavePlayer(WordAudio, false);
                        GlobalUser.WavePlayer.Play();
                    }));
            }
            set
            {
                if (_PlayAudioCommand != value)
                {
                    _PlayAudioCommand = value;
                    RaisePropertyChanged("PlayAudioCommand");
                }
            }
        }



        /// <summary>
        /// 播放发音引导音频文件
        /// </summary>
        private void PlayGuidAudio()
        {
            // Any player already held by GlobalUser is stopped and disposed before a new WaveOut
            // is created. The handlers attached to the old player therefore stay on the disposed
            // instance.
            string audioUrl = string.Empty;
            if (GlobalUser.WavePlayer != null)
            {
                GlobalUser.WavePlayer.Stop();
                GlobalUser.WavePlayer.Dispose();
            }
            GlobalUser.WavePlayer = new WaveOut();
            // A value containing "http" in any letter case is appended to a fixed address. Any
            // other value is appended to WebApiUrl.Url_oss and resolved through
            // WebApiProxy.GetRedirectUrl.
            if (this.GuideAudio.ToLower().Contains("http"))
            {
                audioUrl = "http://audio.example/file/audio/" + this.GuideAudio + "?syveVia_Engine=ST";
            }
            else
            {
                audioUrl = WebApiProxy.GetRedirectUrl(WebApiUrl.Url_oss + this.GuideAudio);
            }
            // Declared outside the task so that both the PlaybackStopped handler and the
            // continuation can dispose it.
            MediaFoundationReader mfr = null;
            // The reader is opened on a worker thread because MediaFoundationReader fetches the
            // URL while it opens. Play is then called on the UI dispatcher.
            Task.Factory.StartNew(() =>
            {
                mfr = new MediaFoundationReader(audioUrl);
                GlobalUser.WavePlayer.Init(mfr);
                // The handlers are attached to the new player after it is initialised, so the step
                // change fires only when this guidance recording ends, and the reader is released
                // then.
                GlobalUser.WavePlayer.PlaybackStopped += (s, e) => mfr.Dispose();
                GlobalUser.WavePlayer.PlaybackStopped += OnPlayGuideAudioStopped;
            }).ContinueWith((task) =>
            {
                // If opening failed, the open error goes to the stopped handler, which logs it and
                // moves on as at the end of playback; an exception from Play is logged.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (task.IsFaulted)
                    {
                        mfr?.Dispose();
                        OnPlayGuideAudioStopped(this, new StoppedEventArgs(task.Exception.InnerException));
                        return;
                    }
                    try
                    {
                        GlobalUser.WavePlayer.Play();
                    }
                    catch (Exception ex)
                    {
                        Log4NetHelper.Error(ex);
                    }
                }));
            });
        }


        /// <summary>
        /// 引导音频播放结束后切换到下一页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnPlayGuideAudioStopped(object sender, StoppedEventArgs e)
        {
            // Runs on a normal PlaybackStopped, and also with the open exception wrapped in
            // StoppedEventArgs when the reader could not be created. In both cases the owner is
            // moved to the second page, so an unreachable guidance file still lets the user
            // continue.
            if (e?.Exception != null)
            {
                Log4NetHelper.Error(string.Format("语音播放异常：{0}", e?.Exception?.Message));
            }
            ChangePageAction?.Invoke(PageTypeEnum.Second);
            // Removes this handler from the PlayNetAudio singleton's OnPlayStoped delegate, if
            // that delegate is set, so it is not invoked from there again.
            if (PlayNetAudio.Instance.OnPlayStoped != null)
            {
                PlayNetAudio.Instance.OnPlayStoped -= OnPlayGuideAudioStopped;
            }
        }
    }


}
