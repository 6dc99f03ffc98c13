/*
 * Drives the second page of a mispronunciation walkthrough: it shows the question's phonics and
 * phonemes with one position in a separate colour, plays a guide recording, and when that
 * recording stops it moves on through a page-change callback. LoadData must run first. It fills
 * the bound properties and the target offset, builds both rows of text blocks into the view's
 * panels, and starts the guide audio. The phoneme row is built from the JSON round-tripped word
 * items, into which stress marks are inserted. Playback uses the shared GlobalUser.WavePlayer,
 * which this class stops, disposes and replaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ST.Common;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ST.Models.Score;
using System.Windows;
using Plugin.Exam.Qs.View.PhonemeDiagnosis;
using Framework.Logging;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows.Media;
using ST.Common.WebApi;
using Plugin.Exam.Qs.Common;
using NAudio.Wave;

namespace Plugin.Exam.Qs.UtilityModels
{
    public class GuideSecondViewVM : ViewModelBase
    {
        /// <summary>
        /// Page-change callback set by LoadData; until then it is null, so the stopped handler's
        /// ?.Invoke does nothing.
        /// </summary>
        Action<PageTypeEnum> ChangePageAction;
        string m_userAudioUrl;
        GuideSecondView m_view;
        List<WordsItem> m_wordsItems;
        public GuideSecondViewVM(GuideSecondView view, List<WordsItem> wordsItems)
        {
            m_view = view;
            // The items are serialized to JSON and read back, and the stress-mark inserts later
            // act on this result rather than on the list the caller passed in.
            m_wordsItems = ST.Common.ToolsHelper.JsonHelper.FromJson<List<WordsItem>>(ST.Common.ToolsHelper.JsonHelper.ToJson(wordsItems));
        }

        /// <summary>
        /// Target position from paperMispron.CurrentMispron.offset; both rows compare it against a
        /// counter that restarts for each word, so 0 picks the first position.
        /// </summary>
        int m_offset = 0;

        public void LoadData(Action<PageTypeEnum> callBack, PaperMispron paperMispron, string questContentAudio, string questContent, string userAudioUrl, RelayCommand<string> recordingCommand)
        {
            ChangePageAction = callBack;
            Word = questContent;
            WordAudio = questContentAudio;
            Mistaken = paperMispron.original_phonetic;
            Standard = paperMispron.target_phonetic;
            GuideText = paperMispron.guide_text;
            m_offset = paperMispron.CurrentMispron.offset;
            GuideAudio = paperMispron.guide_audio;
            m_userAudioUrl = userAudioUrl;
            RecordingCommand = recordingCommand;
            // The rows are built only after m_offset is set, and the guide audio starts only after
            // GuideAudio is set, because both steps read those values.
            BindUserAnswerContent();
            PlayGuidAudio();
        }

        /// <summary>
        /// Builds the spelling row: one 28-point text block per phonic of each word, with
        /// punctuation stripped, in one WrapPanel that replaces the WordContent panel's children.
        /// The phonetic row is built only if this succeeds; otherwise the exception is logged and
        /// that row is not rebuilt.
        /// </summary>
        private void BindUserAnswerContent()
        {
            try
            {
                m_view.WordContent.Children.Clear();
                var wp = new WrapPanel();
                //音标
                var t = new TextBlock();
                for (var a = 0; a < m_wordsItems.Count; a++)
                {
                    for (var b = 0; b < m_wordsItems[a].phonics.Count; b++)
                    {
                        t = new TextBlock();
                        //去掉所有标点符号
                        t.Text = Regex.Replace(m_wordsItems[a].phonics[b].spell ,  @"[!！,，。:：?？．?]", "", RegexOptions.IgnoreCase);
                        // b restarts at zero for every word, so the phonic at index m_offset of
                        // each word gets the first colour; with m_offset 1 and phonics c, a, t,
                        // the a is coloured.
                        if (b == m_offset)
                        {
                            t.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF0843"));
                        }
                        else
                        {
                            t.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#d9230f"));
                        }
                        t.FontSize = 28;
                        wp.Children.Add(t);
                    }
                }
                m_view.WordContent.Children.Add(wp);
                this.BindUserAnswerPhonetic();
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error(ex);
            }
        }

        /// <summary>
        /// Builds the phonetic row inside grey brackets: for each word, stress marks are inserted
        /// into its phoneme list, and each entry becomes a 16-point text block, coloured like the
        /// spelling row by its counted position.
        /// </summary>
        private void BindUserAnswerPhonetic()
        {
            try
            {
                m_view.PhoneticContent.Children.Clear();
                var wp = new WrapPanel();
                //音标
                var openingBracket = new TextBlock();
                openingBracket.Text = "[ ";
                openingBracket.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#999999"));
                openingBracket.FontSize = 16;
                wp.Children.Add(openingBracket);
                for (var a = 0; a < m_wordsItems.Count; a++)
                {
                    // Symbols read before any mark is inserted; the loop below uses them to tell
                    // real phonemes from inserted marks.
                    var phonemeList = m_wordsItems[a].phonemes.Select(p => p.phoneme).ToList();
                    if (m_wordsItems[a].scores != null)
                    {
                        // Only stresses with a non-zero ref_stress get a mark: 1 gives Accent and
                        // any other non-zero value gives Accent2. The mark takes the pronunciation
                        // of the phoneme it is inserted before.
                        foreach (var x in m_wordsItems[a].scores.stress.Where(x => x.ref_stress != 0).OrderByDescending(x => x.phoneme_offset).ToList())
                        {
                            Phonemes phonemes = new Phonemes();
                            phonemes.phoneme = x.ref_stress == 1 ? CommonPublicConfig.Accent : CommonPublicConfig.Accent2;
                            phonemes.pronunciation = m_wordsItems[a].phonemes[x.phoneme_offset].pronunciation;
                            // Marks are inserted from the highest offset down, so an insert never
                            // shifts an offset still to come. Calling this method twice on the same
                            // items would insert the marks again.
                            m_wordsItems[a].phonemes.Insert(x.phoneme_offset, phonemes);
                        }
                    }
                    // The count is compared before it is advanced, so a mark just ahead of the
                    // target shares its count. For example, phonemes k, ae, t with a stress at
                    // offset 1 become k, mark, ae, t with counts 0, 1, 1, 2, and m_offset 1
                    // colours both the mark and ae.
                    int offset = 0;
                    for (var b = 0; b < m_wordsItems[a].phonemes.Count; b++)
                    {
                        var phonemeText = new TextBlock();
                        //去掉所有标点符号
                        phonemeText.Text = Regex.Replace(m_wordsItems[a].phonemes[b].phoneme, @"[!！,，。:：?？．?]", "", RegexOptions.IgnoreCase);
                        if (offset == m_offset)
                        {
                            phonemeText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF0843"));
                        }
                        else
                        {
                            phonemeText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#d9230f"));
                        }
                        phonemeText.FontSize = 16;
                        wp.Children.Add(phonemeText);
                        // A stress-mark symbol is never among the phonemes read into phonemeList, so
                        // it never advances offset. A real symbol that happens to equal a mark
                        // would also advance it.
                        if (phonemeList.Contains(m_wordsItems[a].phonemes[b].phoneme))
                        {
                            offset++;
                        }
                    }
                }
                var closingBracket = new TextBlock();
                closingBracket.Text = " ]";
                closingBracket.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#999999"));
                closingBracket.FontSize = 16;
                wp.Children.Add(closingBracket);
                m_view.PhoneticContent.Children.Add(wp);
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error(ex);
            }
        }

        /// <summary>
        /// Returns false for null or empty text, true for any text longer than one character
        /// without checking it, and otherwise whether the single character is a letter.
        /// </summary>
        private bool IsLetter(string text)
        {
            try
            {
                if (string.IsNullOrEmpty(text))
                    return false;
                if (text.Length > 1)
                    return true;
                return char.IsLetter(text[0]);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Like every bound property below, the setter raises PropertyChanged only when the value
        /// changes.
        /// </summary>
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

        RelayCommand<string> _PlayAudioCommand;
        /// <summary>
        /// 播放单词发音
        /// </summary>
        public RelayCommand<string> PlayAudioCommand
        {
            get
            {
                // Created on first read and then reused; each run reinitialises the shared player
                // with WordAudio through MispronPopupModel and starts it.
                return _PlayAudioCommand ??
                       (_PlayAudioCommand = new RelayCommand<string>(s =>
                       {
                           MispronPopupModel.InitWavePlayer(WordAudio, false);
                           GlobalUser.WavePlayer.Play();
                       }));
            }
            set
            {
                if (_PlayAudioCommand == value) return;
                _PlayAudioCommand = value;
                RaisePropertyChanged("PlayAudioCommand");
            }
        }

        /// <summary>
        /// Stops and disposes whatever the shared player held and puts a fresh WaveOut in its place
        /// before the guide audio is opened.
        /// </summary>
        private void PlayGuidAudio()
        {
            string audioUrl = string.Empty;
            GlobalUser.WavePlayer?.Stop();
            GlobalUser.WavePlayer?.Dispose();
            GlobalUser.WavePlayer = new WaveOut();
            // A value that contains vioce, in any case, is a path under the application base
            // directory with .mp3 appended; any other value goes to the speaker endpoint through a
            // redirect URL. A null GuideAudio throws here, outside any handler, up to LoadData's
            // caller.
            if (GuideAudio.ToLower().Contains("vioce"))
            {
                //本包语音url
                audioUrl = AppDomain.CurrentDomain.BaseDirectory + GuideAudio + ".mp3";
            }
            else
            {
                //生成语音url
                audioUrl = WebApiProxy.GetRedirectUrl("api/Speaker/GetSpeakerMusice?value=" + GuideAudio);
            }
            // Declared outside the task so the continuation can dispose a reader that opened but
            // whose Init then failed.
            MediaFoundationReader mfr = null;
            // Opening the reader may fetch from the network, so it runs off the UI thread. Play is
            // then marshalled back to the dispatcher, and any failure there is logged.
            Task.Factory.StartNew(() =>
            {
                mfr = new MediaFoundationReader(audioUrl);
                GlobalUser.WavePlayer.Init(mfr);
                // The stopped handlers are attached only after Init succeeds; the reader is
                // released when playback stops.
                GlobalUser.WavePlayer.PlaybackStopped += (s, e) => mfr.Dispose();
                GlobalUser.WavePlayer.PlaybackStopped += OnPlayGuideAudioStopped;
            }).ContinueWith(task =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // If the reader could not be opened, the open error goes to the stopped
                    // handler, which logs it and moves on to the third page.
                    if (task.IsFaulted)
                    {
                        mfr?.Dispose();
                        // The task wraps the original error in an AggregateException, so its inner
                        // exception is passed on.
                        OnPlayGuideAudioStopped(this, new StoppedEventArgs(task.Exception.InnerException));
                        return;
                    }
                    try
                    {
                        // A failure to start is only logged here and does not itself lead to the
                        // third page.
                        GlobalUser.WavePlayer.Play();
                    }
                    catch (Exception ex)
                    {
                        Log4NetHelper.Error(ex);
                    }
                });
            });
        }

        /// <summary>
        /// Runs when guide playback ends or fails, logs any error, and moves to the third page
        /// through the LoadData callback.
        /// </summary>
        protected virtual void OnPlayGuideAudioStopped(object sender, StoppedEventArgs e)
        {
            if (e?.Exception != null)
            {
                Log4NetHelper.Error($"讲解播放失败{e?.Exception?.Message}");
            }

            //讲解播放完进入第三页面
            ChangePageAction?.Invoke(PageTypeEnum.Third);

            // Removes this handler from PlayNetAudio.Instance.OnPlayStoped when that has
            // subscribers; the handler added to PlaybackStopped in PlayGuidAudio stays on that
            // WaveOut until the next call replaces the player.
            if (PlayNetAudio.Instance.OnPlayStoped != null)
            {
                PlayNetAudio.Instance.OnPlayStoped -= OnPlayGuideAudioStopped;
            }
        }
    }
}
