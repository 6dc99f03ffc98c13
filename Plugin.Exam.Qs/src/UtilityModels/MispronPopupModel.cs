/*
 * Hosts the mispronunciation popup as a series of pages, swapping the view shown through PronView.
 * The constructor stops the shared player, the recorder and network playback before storing the
 * item's data, and LoadData opens the first page. Each page view model gets LoadPage as its
 * callback, so pages advance themselves; the result page is opened separately through
 * LoadFourthPage with a word and a score. InitWavePlayer is the static helper ListenFirstViewVM
 * uses to load audio into GlobalUser.WavePlayer, either from the encrypted paper package or from a
 * full file path.
 */
using GalaSoft.MvvmLight.Command;
using NAudio.Wave;
using Plugin.Exam.Qs.View.PhonemeDiagnosis;
using ST.Common;
using ST.Common.ToolsHelper;
using ST.Common.WebApi;
using ST.Models.Score;
using System;
using System.Collections.Generic;
using System.Text;
using static Framework.Logging.Log4NetHelper;
namespace Plugin.Exam.Qs.UtilityModels
{
    public class MispronPopupModel : MisPopupModelBase
    {
        /// <summary>
        /// 弹窗提示音所在的文件夹（相对程序目录）
        /// </summary>
        public static class soundsPath
        {
            public const string music = @"Res\Sound";
        }

        private string m_userAudioUrl;
        private PaperMispron m_paperMispron;
        private string m_questContentAudio;
        private string m_questContent;
        private RelayCommand<string> m_recordingCommand;
        private List<WordsItem> m_wordsItems;
        private float m_lastScore;
        /// <summary>
        /// Set by LoadThirdPage to the try-it page's RecordPause; until then it is null and
        /// OnRecordAction does nothing.
        /// </summary>
        public Action<bool> RecordAction;

        public MispronPopupModel(PaperMispron paperMispron, string questContentAudio, string questContent,
            string userAudioUrl, List<WordsItem> wordsItems, RelayCommand<string> recordingCommand, float lastScore)
        {
            // Stop quiz play
            GlobalUser.WavePlayer?.Stop();
            // Stopped and then disposed, so the quiz player releases its output device before the
            // popup's own players are created.
            GlobalUser.WavePlayer?.Dispose();

            // Stop recording
            GlobalUser.Recorder?.Stop();
            // Cleared after stopping, so later code finds no recorder still attached.
            GlobalUser.Recorder = null;

            // Stop quiz anwser play
            PlayNetAudio.Instance.StopPlayback();

            m_userAudioUrl = userAudioUrl;
            m_paperMispron = paperMispron;
            m_questContentAudio = questContentAudio;
            m_questContent = questContent;
            m_recordingCommand = recordingCommand;
            m_wordsItems = wordsItems;
            m_lastScore = lastScore;
        }

        public override void Stop()
        {
            GlobalUser.WavePlayer?.Stop();
            GlobalUser.WavePlayer?.Dispose();

            GlobalUser.Recorder?.Stop();
            GlobalUser.Recorder = null;

            // The callback is removed before StopPlay is called, detaching whatever handler an
            // earlier page set.
            PlayNetAudio.Instance.OnPlayStoped = null;
            PlayNetAudio.Instance.StopPlay();
        }

        public override void LoadData()
        {
            LoadPage(PageTypeEnum.first);
        }

        public void LoadPage(PageTypeEnum pagetype)
        {
            // Only the first three page values are handled, and any other value leaves PronView
            // unchanged; the result page needs a word and scores, so it has its own
            // LoadFourthPage.
            switch (pagetype)
            {
                case PageTypeEnum.first:
                    LoadFirstPage();
                    break;

                case PageTypeEnum.Second:
                    LoadSecondPage();
                    break;

                case PageTypeEnum.Third:
                    LoadThirdPage();
                    break;
            }
        }

        /// <summary>
        /// Listen carefully
        /// </summary>
        private void LoadFirstPage()
        {
            ListenFirstView view = new ListenFirstView();
            ListenFirstViewVM viewModel = new ListenFirstViewVM();
            view.DataContext = viewModel;
            // PronView is set before LoadData because ListenFirstViewVM starts playing at once
            // inside LoadData.
            PronView = view;
            viewModel.LoadData(LoadPage, m_paperMispron, m_questContentAudio, m_questContent, m_userAudioUrl, m_recordingCommand);
        }

        /// <summary>
        /// Guide
        /// </summary>
        private void LoadSecondPage()
        {
            GuideSecondView view = new GuideSecondView();
            GuideSecondViewVM viewModel = new GuideSecondViewVM(view, m_wordsItems);
            view.DataContext = viewModel;
            PronView = view;
            viewModel.LoadData(LoadPage, m_paperMispron, m_questContentAudio, m_questContent, m_userAudioUrl, m_recordingCommand);
        }

        /// <summary>
        /// Record
        /// </summary>
        public void OnRecordAction(bool recordPause)
        {
            RecordAction?.Invoke(recordPause);
        }

        /// <summary>
        /// Try it
        /// </summary>
        private void LoadThirdPage()
        {
            TryItThirdView view = new TryItThirdView();
            TryItThirdViewVM viewModel = new TryItThirdViewVM();
            // Rebinding here means OnRecordAction always reaches the most recently loaded try-it
            // page.
            RecordAction = viewModel.RecordPause;
            view.DataContext = viewModel;
            PronView = view;
            viewModel.LoadData(LoadPage, m_paperMispron, m_questContentAudio, m_questContent, m_userAudioUrl, m_recordingCommand);
        }

        /// <summary>
        /// Result
        /// </summary>
        /// <param name="word">words</param>
        /// <param name="curScore">Current score</param>
        public void LoadFourthPage(string word, float curScore, Action<float> ReturnResult, int conversion = 1)
        {
            // Invoke marshals the work onto the UI thread, since WPF views must be created there,
            // and blocks the caller until the page is in place; m_lastScore comes from the
            // constructor and conversion is passed through unchanged.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                ResultFourth view = new ResultFourth();
                ResultFourthVM viewModel = new ResultFourthVM();
                view.DataContext = viewModel;
                PronView = view;
                viewModel.LoadData(LoadPage, word, m_lastScore, curScore, ReturnResult, conversion);
            });
        }

        private object _PronView;
        /// <summary>
        /// View
        /// </summary>
        public object PronView
        {
            get { return _PronView; }
            set
            {
                if (_PronView == value)
                {
                    return;
                }

                _PronView = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Each call makes a new WaveOut and stores it in GlobalUser.WavePlayer, replacing the
        /// previous player. A player and its reader are disposed when its playback stops (at the
        /// end, or by the Stop below), after which its own stop handlers still run.
        /// </summary>
        public static void InitWavePlayer(string audioUrl, bool isFullPath = false)
        {
            GlobalUser.WavePlayer?.Stop();
            // Need to new player
            GlobalUser.WavePlayer = new WaveOut();

            if (!isFullPath)
            {
                // Package lookup: the folder is the audio package under the program directory, the
                // subfolder is the uppercase HMAC-MD5 of paper name plus paper number, and the
                // file is the lowercase HMAC-MD5 of audioUrl's file name without extension plus
                // .gcz7; for an audioUrl of a/word.mp3, only "word" is hashed.
                string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Pri\Package\PHONETICSANDREADING7.3.2\AUDIO");
                path = System.IO.Path.Combine(path,
                    SecurityHelper.HmacMd5Encrypt(GlobalUser.SelectPaperName + GlobalUser.SelectPaperNumber, @"md5", Encoding.UTF8).ToUpper(),
                    SecurityHelper.HmacMd5Encrypt(System.IO.Path.GetFileNameWithoutExtension(audioUrl), @"md5", Encoding.UTF8).ToLower()+".gcz7");
                if (System.IO.File.Exists(path))
                {
                    // play local
                    var data = FileSecretHelper.DecryptFile0(path, "md5");
                    // The file is decrypted into a stream that is read as MP3; the player, the
                    // reader and the stream are disposed together on stop.
                    var reader = new Mp3FileReader(data);
                    GlobalUser.WavePlayer.Init(reader);
                    GlobalUser.WavePlayer.PlaybackStopped += (s, e) => { ((IWavePlayer)s).Dispose(); reader.Dispose(); data.Dispose(); };
                }
                else
                {
                    // Missing package audio raises an exception rather than being skipped
                    // silently, so callers see it directly.
                    throw new Exception("Did not find local audio files");
                }
            }
            else
            {
                // AudioFileReader throws when the path cannot be opened; PlayUserAudio relies on
                // this to fall back to the server copy.
                var reader = new AudioFileReader(audioUrl);
                GlobalUser.WavePlayer.Init(reader);
                GlobalUser.WavePlayer.PlaybackStopped += (s, e) => { ((IWavePlayer)s).Dispose(); reader.Dispose(); };
            }
        }
    }
}
