/*
 * Backs a popup that shows one word's score, phonetic symbols, Chinese meanings and pronunciation
 * playback. The constructor only stores the word and score, and LoadData publishes them to bound
 * properties. LoadData then fetches the translation on a background task through GetTranslate and,
 * if a model arrived, has GenerateContentText fill the phonetics, audio URLs and meanings on the
 * UI thread. The two play commands stop current playback, switch their icon to the playing state
 * and call PlayWordAudio, which plays the URL through the PlayNetAudio singleton.
 * OnPlayAudioStopped and every failure path return the icons to their idle state through
 * ResetPlayIcon.
 */
using Framework.Logging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using NAudio.Wave;
using ST.Common;
using ST.Common.ToolsHelper;
using ST.Common.WebApi;
using ST.Models.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Plugin.Exam.Qs.View.TransLatePopup
{
    //中文释义实体类
    public class WordMeansModel
    {
        /// <summary>
        /// 中文释义
        /// </summary>
        public string Mean { get; set; }
    }

    public class TransLateVM : ViewModelBase
    {
        /// <summary>
        /// Set by GenerateContentText and falls back to the TTS URL when the service gives no
        /// British audio; empty or null makes playback just reset the icons.
        /// </summary>
        private string m_englishAudio;//英式音频地址
        private string m_usaAudio;//美式音频地址
        private string m_ttsAudio;//tts音频地址
        /// <summary>
        /// Word and score are only held here until LoadData copies them into the bound properties.
        /// </summary>
        private string m_word;
        private string m_score;
        /// <summary>
        /// Stays null until GetTranslate deserializes a successful response, and LoadData uses that
        /// null to decide to show the no-translation hint.
        /// </summary>
        private Retdata m_getTranslateModel;//翻译的结果

        #region 事件

        private RelayCommand<string> _PlayEnglishAudio;
        /// <summary>
        /// 播放音频按钮
        /// </summary>
        public RelayCommand<string> PlayEnglishAudio
        {
            get
            {
                return _PlayEnglishAudio
                    ?? (_PlayEnglishAudio = new RelayCommand<string>(s =>
                    {
                        // Any sound already playing is stopped first, so the two pronunciations
                        // never overlap.
                        if (!PlayNetAudio.Instance.Stoped)
                        {
                            PlayNetAudio.Instance.StopPlayback();
                        }

                        #region 定制播放音频图标的逻辑

                        //默认播放
                        this.PlayEnglishBugle = Visibility.Collapsed;
                        // Only the British icon pair changes here; ResetPlayIcon puts it back when
                        // playback ends or fails.
                        this.PlayIngEnglishBugle = Visibility.Visible;
                        #endregion

                        // The URL may be the TTS fallback chosen in GenerateContentText, or null
                        // if that method never ran.
                        PlayWordAudio(m_englishAudio);
                    }));
            }
        }

        private RelayCommand<string> _PlayUSAAudio;
        /// <summary>
        /// 播放音频按钮
        /// </summary>
        public RelayCommand<string> PlayUSAAudio
        {
            get
            {
                return _PlayUSAAudio
                    ?? (_PlayUSAAudio = new RelayCommand<string>(s =>
                    {
                        if (!PlayNetAudio.Instance.Stoped)
                        {
                            PlayNetAudio.Instance.StopPlayback();
                        }

                        #region 定制播放音频图标的逻辑

                        //默认播放
                        this.PlayUSABugle = Visibility.Collapsed;
                        // Same icon switch as the British command, applied to the American icon
                        // pair.
                        this.PlayingUSABugle = Visibility.Visible;
                        #endregion

                        PlayWordAudio(m_usaAudio);//播放
                    }));
            }
        }

        private RelayCommand<string> _CloseTranslateView;
        /// <summary>
        /// 关闭翻译弹窗
        /// </summary>
        public RelayCommand<string> CloseTranslateView
        {
            get
            {
                return _CloseTranslateView
                       ?? (_CloseTranslateView = new RelayCommand<string>(s =>
                       {
                           //关闭翻译
                           GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>(string.Empty, "CloseTranslateView");
                       }));
            }
        }
        #endregion

        #region 属性
        private List<WordMeansModel> _ChineseTranslationList;
        /// <summary>
        /// 中文释义列表
        /// </summary>
        public List<WordMeansModel> ChineseTranslationList
        {
            get { return _ChineseTranslationList; }
            set { _ChineseTranslationList = value; RaisePropertyChanged("ChineseTranslationList"); }
        }

        private string _Word;
        /// <summary>
        /// 要翻译的单词
        /// </summary>
        public string Word
        {
            get { return _Word; }
            set { _Word = value; RaisePropertyChanged("Word"); }
        }

        private string _ScoreText;
        /// <summary>
        /// 分数的文本
        /// </summary>
        public string ScoreText
        {
            get { return _ScoreText; }
            set { _ScoreText = value; RaisePropertyChanged("ScoreText"); }
        }

        private string _EnglishSoundmark;
        /// <summary>
        /// 英式音标
        /// </summary>
        public string EnglishSoundmark
        {
            get { return _EnglishSoundmark; }
            set { _EnglishSoundmark = value; RaisePropertyChanged("EnglishSoundmark"); }
        }

        private string _USASoundmark;
        /// <summary>
        /// 美式音标
        /// </summary>
        public string USASoundmark
        {
            get { return _USASoundmark; }
            set { _USASoundmark = value; RaisePropertyChanged("USASoundmark"); }
        }

        private Visibility _PlayEnglishBugle = Visibility.Visible;
        /// <summary>
        /// 英式音频图标
        /// </summary>
        public Visibility PlayEnglishBugle
        {
            get { return _PlayEnglishBugle; }
            set { _PlayEnglishBugle = value; RaisePropertyChanged("PlayEnglishBugle"); }
        }

        private Visibility _PlayIngEnglishBugle = Visibility.Collapsed;
        /// <summary>
        /// 英式正在播放的音频图标
        /// </summary>
        public Visibility PlayIngEnglishBugle
        {
            get { return _PlayIngEnglishBugle; }
            set { _PlayIngEnglishBugle = value; RaisePropertyChanged("PlayIngEnglishBugle"); }
        }

        private Visibility _PlayUSABugle = Visibility.Visible;
        /// <summary>
        /// 美式音频图标
        /// </summary>
        public Visibility PlayUSABugle
        {
            get { return _PlayUSABugle; }
            set { _PlayUSABugle = value; RaisePropertyChanged("PlayUSABugle"); }
        }

        private Visibility _PlayingUSABugle = Visibility.Collapsed;
        /// <summary>
        /// 美式正在播放的音频图标
        /// </summary>
        public Visibility PlayingUSABugle
        {
            get { return _PlayingUSABugle; }
            set { _PlayingUSABugle = value; RaisePropertyChanged("PlayingUSABugle"); }
        }

        private Visibility _ScoreTextVisible = Visibility.Visible;
        /// <summary>
        /// 测试成绩文字的显示可
        /// </summary>
        public Visibility ScoreTextVisible
        {
            get { return _ScoreTextVisible; }
            // This setter and the ones below skip the change notification when the value is
            // unchanged; the setters above always raise it.
            set { if (_ScoreTextVisible == value) return;_ScoreTextVisible = value; RaisePropertyChanged("ScoreTextVisible"); }
        }

        private Visibility _ScoreTextWithTotalScoreVisible = Visibility.Collapsed;
        /// <summary>
        /// 试课测试成绩含有总分
        /// </summary>
        public Visibility ScoreTextWithTotalScoreVisible
        {
            get { return _ScoreTextWithTotalScoreVisible; }
            set { if (_ScoreTextWithTotalScoreVisible == value) return; _ScoreTextWithTotalScoreVisible = value; RaisePropertyChanged("ScoreTextWithTotalScoreVisible"); }
        }

        private string _TotalScoreTotal;
        /// <summary>
        /// 总分
        /// </summary>
        public string TotalScoreTotal
        {
            get => _TotalScoreTotal;
            set { if (_TotalScoreTotal == value) return; _TotalScoreTotal = value; RaisePropertyChanged("TotalScoreTotal"); }
        }

        private Visibility _TransLateVisible = Visibility.Hidden;
        /// <summary>
        /// 翻译内容显示
        /// </summary>
        public Visibility TransLateVisible
        {
            get { return _TransLateVisible; }
            // Starts Hidden rather than Collapsed, so the translation area keeps its layout space
            // before data arrives.
            set { if (_TransLateVisible == value) return; _TransLateVisible = value; RaisePropertyChanged("TransLateVisible"); }
        }

        private Visibility _NoneTranslationVisible = Visibility.Collapsed;
        /// <summary>
        /// 无翻译提示显示
        /// </summary>
        public Visibility NoneTranslationVisible
        {
            get { return _NoneTranslationVisible; }
            set { if (_NoneTranslationVisible == value) return; _NoneTranslationVisible = value; RaisePropertyChanged("NoneTranslationVisible"); }
        }

        #endregion
        //构造
        public TransLateVM(string word, string score,string totalScore="")
        {
            //初始化
            this.ResetPlayIcon();
            // The constructor calls ResetPlayIcon first, so the icons begin in the idle state; the
            // total score is published at once because LoadData tests it.
            m_word = word;
            m_score = score;
            TotalScoreTotal = totalScore;
        }

        #region 方法
        /// <summary>
        /// 加载数据
        /// </summary>
        public void LoadData()
        {
            // Word must be set before the background task starts, because GetTranslate reads this
            // property, not the field, to build the request.
            Word = m_word;//单词
            // For score "85" this gives "85分"; when a total score is present the text stays "85"
            // and the total-score display replaces the plain one.
            ScoreText = m_score + "分";//分数

            //试课测试成绩含有总分
            if (!string.IsNullOrEmpty(TotalScoreTotal))
            {
                ScoreText = m_score;
                ScoreTextVisible = Visibility.Collapsed;
                ScoreTextWithTotalScoreVisible = Visibility.Visible;
            }
           
            //请求翻译的任务
            Task.Factory.StartNew(() =>
            {
                // Runs synchronously on the task's thread pool thread, so the null check below
                // sees the result of this request.
                GetTranslate();//获取数据
                // A failed request, a non-zero return code, no data or unparsable data leaves the
                // model null, and the no-translation hint is shown instead.
                if (m_getTranslateModel == null)
                {
                    // A failed request, a nonzero return code, missing or unparsable data or an
                    // exception in GetTranslate leaves the model null, and the no-translation hint
                    // is shown instead.
                    this.NoneTranslationVisible = Visibility.Visible;
                    this.TransLateVisible = Visibility.Hidden;
                    return;
                }
                //主线程中显示数据
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // The properties and the meanings list are filled through the dispatcher so
                    // the bound collections are replaced on the UI thread.
                    GenerateContentText();
                }));
            });
        }
        /// <summary>
        /// 生成显示的文本
        /// </summary>
        private void GenerateContentText()
        {
            // Three cases show the no-translation hint: no symbols list, an empty list, or a first
            // entry with neither phonetic; only the first entry is ever read.
            if (m_getTranslateModel.symbols == null)
            {
                //无翻译显示
                this.NoneTranslationVisible = Visibility.Visible;
                this.TransLateVisible = Visibility.Hidden;
            }
            else if (m_getTranslateModel.symbols.Count <= 0)
            {
                //无翻译显示
                this.NoneTranslationVisible = Visibility.Visible;
                this.TransLateVisible = Visibility.Hidden;
            }
            else if (string.IsNullOrEmpty(m_getTranslateModel.symbols[0].ph_en) && string.IsNullOrEmpty(m_getTranslateModel.symbols[0].ph_am))
            {
                //无翻译显示
                this.NoneTranslationVisible = Visibility.Visible;
                this.TransLateVisible = Visibility.Hidden;
            }
            else
            {
                //隐藏无翻译
                this.NoneTranslationVisible = Visibility.Collapsed;
                this.TransLateVisible = Visibility.Visible;


                // Brackets are added even to an empty phonetic; the checks below replace such a
                // "[]" with the other accent's text.
                EnglishSoundmark = "[" + m_getTranslateModel.symbols[0].ph_en + "]";//英式音标
                USASoundmark = "[" + m_getTranslateModel.symbols[0].ph_am + "]";//美式音标
                m_englishAudio = m_getTranslateModel.symbols[0].ph_en_mp3;//英式音频地址
                m_usaAudio = m_getTranslateModel.symbols[0].ph_am_mp3;//美式音频地址
                m_ttsAudio = m_getTranslateModel.symbols[0].ph_tts_mp3;//tts音频地址

                //有些单词只有英式，美式为空；有些单词则相反，只有美式，英式的为空。该句代码的意思为即使服务器没返回音频地址，我也可以播放单词，只是效果（美式或者英式）略有差异。

                //音频地址处理
                if (string.IsNullOrEmpty(m_getTranslateModel.symbols[0].ph_en))
                {
                    // Example: ph_en "" and ph_am "æp" first give "[]" and "[æp]", and this copies
                    // "[æp]" to the British field; both empty cannot reach here.
                    EnglishSoundmark = USASoundmark;
                }
                if (string.IsNullOrEmpty(m_getTranslateModel.symbols[0].ph_am))
                {
                    USASoundmark = EnglishSoundmark;
                }

                //英/美无音频地址时，采用tts地址
                if (string.IsNullOrEmpty(m_englishAudio))
                {
                    // With no British or American MP3, the TTS URL is played for that accent; if
                    // it is also empty, PlayWordAudio only resets the icons.
                    m_englishAudio = m_ttsAudio;
                }
                if (string.IsNullOrEmpty(m_usaAudio))
                {
                    m_usaAudio = m_ttsAudio;
                }

                //解析中文释义
                List<WordMeansModel> _chineseTranslationList = new List<WordMeansModel>();
                // Without parts the method returns before assigning ChineseTranslationList, so the
                // list keeps its earlier value while phonetics and audio still show.
                if (m_getTranslateModel.symbols[0].parts == null)
                    return;

                foreach (var item in m_getTranslateModel.symbols[0].parts)
                {
                    var means = string.Empty;
                    // The meanings are joined with no separator and prefixed by the part label, so
                    // part "n." with means ["a", "b"] gives "n.ab".
                    item.means.ForEach(m => means += m);
                    _chineseTranslationList.Add(new WordMeansModel()
                    {
                        Mean = item.part + means,
                    });
                }
                // A new list is assigned rather than the old one changed, because only the setter
                // raises the change notification the binding needs.
                ChineseTranslationList = _chineseTranslationList;
            }
        }
        /// <summary>
        /// 获取翻译内容
        /// </summary>
        private void GetTranslate()
        {
            try
            {
                {
                    //构造并请求api
                    AccessTranslateApiModel _param = new AccessTranslateApiModel()
                    {
                        w = Word,
                        token = GlobalUser.USER.Token
                    };
                    // The request carries the word and the logged-in user's token; a nonzero
                    // retCode leaves the model unset and shows the hint at once.
                    RespCode _translateRespCode = WebApiProxy.GetHtmlRespInfo(_param, ApiType.ApiGetWWord, actionName: "GetTranslate");
                    //解析api结果
                    if (_translateRespCode.retCode != 0)
                    {
                        this.NoneTranslationVisible = Visibility.Visible;
                        this.TransLateVisible = Visibility.Hidden;
                        return;
                    }

                    // retData is turned back into its string form and parsed into Retdata; a parse
                    // failure throws into the catch below.
                    m_getTranslateModel = JsonHelper.JsonDeserialize<Retdata>(_translateRespCode.retData.ToString());
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so LoadData sees the model unchanged and
                // decides what to show from that.
                Log4NetHelper.Error("翻译时异常", ex);
            }
        }

        /// <summary>
        /// 播放单词音频
        /// </summary>
        /// <param name="audioUrl"></param>
        private void PlayWordAudio(string audioUrl)
        {
            // An empty URL means nothing can play and no stop event will come, so the icons are
            // reset here instead.
            if (string.IsNullOrEmpty(audioUrl))
            {
                this.ResetPlayIcon();
                return;
            }
            try
            {
                //停止历史声音
                if (GlobalUser.Recorder != null)
                {
                    // The recorder and player kept on GlobalUser are stopped and cleared first, so
                    // this pronunciation does not overlap other recording or playback.
                    GlobalUser.Recorder.Stop();
                    GlobalUser.Recorder = null;
                }

                if (GlobalUser.WavePlayer != null)
                {
                    GlobalUser.WavePlayer.Stop();
                    GlobalUser.WavePlayer = null;
                }

                //监听声音结束事件
                PlayNetAudio.Instance.OnPlayStoped = null;
                PlayNetAudio.Instance.OnPlayStoped += OnPlayAudioStopped;
                PlayNetAudio.Instance.Play(audioUrl);
            }
            catch
            {
                // Any failure to start playback puts both icon pairs back to idle, since no stop
                // event will reset them.
                ResetPlayIcon();
            }
        }

        /// <summary>
        /// Called when PlayNetAudio stops; it restores both icon pairs and unsubscribes, so a later
        /// stop reaches this view model only after a new play subscribes it again.
        /// </summary>
        protected virtual void OnPlayAudioStopped(object sender, StoppedEventArgs e)
        {
            //声音结束
            this.ResetPlayIcon();
            if (PlayNetAudio.Instance.OnPlayStoped != null)
            {
                PlayNetAudio.Instance.OnPlayStoped -= OnPlayAudioStopped;
            }
        }

        /// <summary>
        /// 显示默认音频播放按钮逻辑
        /// </summary>
        private void ResetPlayIcon()
        {
            //未播放
            this.PlayEnglishBugle = Visibility.Visible;
            // Both accents are reset together, since the stop event does not say which one was
            // playing.
            this.PlayIngEnglishBugle = Visibility.Collapsed;
            this.PlayUSABugle = Visibility.Visible;
            this.PlayingUSABugle = Visibility.Collapsed;
        }
        #endregion

    }
}
