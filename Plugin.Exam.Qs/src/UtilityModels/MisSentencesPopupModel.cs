/*
 * Runs a three-page pronunciation popup for one word: a guide page, a try-it page and a result
 * page. Each page is created with its view model and exposed through PronView for the host to
 * show. The pages advance by calling back into LoadPage, and the second page also reports the new
 * score, which the result page compares with the word's earlier overall score. Construction and
 * Stop both halt the shared player, the recorder and the network audio so that nothing from the
 * previous screen keeps sounding.
 */
using ST.Models.Score;
using System;
using ST.Common.WebApi;
using Plugin.Exam.Qs.View.SentencesDiagnosis;
using GalaSoft.MvvmLight.Command;
using Framework.Logging;

namespace Plugin.Exam.Qs.UtilityModels
{
    public class MisSentencesPopupModel : MisPopupModelBase
    {
        /// <summary>
        /// 弹窗关闭的消息标识：ResultThirdVM 完成时在此标识上发送
        /// </summary>
        public static readonly string CloseMessageModelTarget = "StopPlayLastAudio";

        PaperMispron m_paperMispron;

        /// <summary>
        /// 对应发音错误诊断的单词
        /// </summary>
        WordsItem m_wordsItem;

        /// <summary>
        /// 对应发音错误诊断的音素
        /// </summary>
        Phonics m_phonics;


        float m_lastScore;

        float m_currentScore;

        /// <summary>
        /// Passed unchanged to ResultThirdVM when the third page loads, so it has to be assigned
        /// before then.
        /// </summary>
        public Action<float, string> FinishedCallback;

        /// <summary>
        /// conversion   1--主界面     2--学不懂
        /// </summary>
        /// <param name="conversion"></param>
        public MisSentencesPopupModel(WordsItem wordsItem, Phonics phonics, PaperMispron paperMispron, int conversion = 1)
        {
            if (ST.Common.GlobalUser.WavePlayer != null)
            {
                ST.Common.GlobalUser.WavePlayer.Stop();
                ST.Common.GlobalUser.WavePlayer.Dispose();
            }
            if (ST.Common.GlobalUser.Recorder != null)
            {
                ST.Common.GlobalUser.Recorder.Stop();
                ST.Common.GlobalUser.Recorder = null;
            }
            ST.Common.PlayNetAudio.Instance.StopPlayback();
            this.m_conversion = conversion;

            this.m_paperMispron = paperMispron;
            this.m_wordsItem = wordsItem;
            this.m_phonics = phonics;
            // Baseline shown on the result page: the word's overall score, or 0 when the word has
            // no scores. An overall of 62 gives m_lastScore 62.
            this.m_lastScore = wordsItem.scores == null ? 0 : wordsItem.scores.overall;
        }
        public override void Stop()
        {
            if (ST.Common.GlobalUser.WavePlayer != null)
            {
                ST.Common.GlobalUser.WavePlayer.Stop();
                ST.Common.GlobalUser.WavePlayer.Dispose();
            }
            if (ST.Common.GlobalUser.Recorder != null)
            {
                ST.Common.GlobalUser.Recorder.Stop();
                ST.Common.GlobalUser.Recorder = null;
            }
            // The network player's stop delegate is cleared before stopping, so no handler stays
            // registered there.
            ST.Common.PlayNetAudio.Instance.OnPlayStoped = null;
            ST.Common.PlayNetAudio.Instance.StopPlay();
        }

        public override void LoadData()
        {
            LoadPage(PageTypeEnum.first);
        }

        /// <summary>
        /// Only the three listed pages are handled, and any other value leaves PronView as it was.
        /// GuideFirstViewVM and ResultThirdVM receive this method as their page callback.
        /// </summary>
        public void LoadPage(PageTypeEnum pagetype)
        {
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
        private void LoadFirstPage()
        {
            var view = new GuideFirstView();
            var guideFirstViewVM = new GuideFirstViewVM(view, this.m_wordsItem);
            view.DataContext = guideFirstViewVM;
            PronView = view;
            // The guide page needs no further call from here. It advances on its own through
            // LoadPage when its guidance audio stops.
            guideFirstViewVM.LoadData(LoadPage, m_paperMispron, string.Empty, this.m_wordsItem.word, string.Empty, null);
        }

        private void LoadSecondPage()
        {
            var view = new TryItSecondView();
            var tryItSecondViewVM = new TryItSecondViewVM();
            view.DataContext = tryItSecondViewVM;
            PronView = view;
            tryItSecondViewVM.LoadData(OnSecondPageCallback, this.m_paperMispron, this.m_wordsItem.word);
        }

        /// <summary>
        /// The try-it score is stored before switching so that LoadThirdPage can pass it on as the
        /// current score.
        /// </summary>
        private void OnSecondPageCallback(PageTypeEnum pagetype, float score)
        {
            m_currentScore = score;
            LoadPage(pagetype);
        }

        private void LoadThirdPage()
        {
            // Built through the UI dispatcher, so the result view is created on the UI thread
            // whichever thread raised the try-it page's callback.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var view = new ResultThirdView();
                var resultThirdVM = new ResultThirdVM();
                view.DataContext = resultThirdVM;
                PronView = view;
                resultThirdVM.LoadData(LoadPage, this.m_wordsItem.word, m_lastScore, m_currentScore, FinishedCallback, m_conversion);
            }));
        }

        private object _PronView;
        public object PronView
        {
            get
            {
                return _PronView;
            }
            set
            {
                if (_PronView != value)
                {
                    _PronView = value;
                    RaisePropertyChanged("PronView");
                }
            }

        }
        /// <summary>
        /// Score scale flag taken from the constructor and forwarded to the result page.
        /// </summary>
        int m_conversion = 1;
    }
}
