/*
 * View-model for the result page after a retry. It compares a new score with an earlier one, shows
 * either the praise set or the try-again set of indicators, plays a matching prompt, and hands the
 * outcome back through callbacks. LoadData must run first: it stores the page-change and result
 * callbacks and the conversion factor, then sets the word and scores and picks the indicators.
 * FinishCommand reports the score gain and the trimmed word to the caller and broadcasts a close
 * message. ComeAgainCommand asks the host to go back to the second page.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using System.Windows.Threading;
using System.Windows;
using System.IO;
using ST.Common.ToolsHelper;
using Framework.Logging;
using Framework.Engine.Enums;
using Framework.Engine.Models;
using GalaSoft.MvvmLight.Messaging;
using ST.Common;

namespace Plugin.Exam.Qs.UtilityModels
{
    public class ResultThirdVM : ViewModelBase
    {
        #region 
        /// <summary>
        /// Supplied by LoadData; receives the score gain and trimmed word when FinishCommand runs.
        /// It is null-checked at the call, so a missing callback is skipped.
        /// </summary>
        private Action<float, string> m_ReturnResult;
        /// <summary>
        /// Supplied by LoadData; ComeAgainCommand uses it to switch the host back to the second
        /// page.
        /// </summary>
        private Action<PageTypeEnum> ChangePageAction;
        #endregion 
        #region Fileds
        #region 
        private float _LastScore;
        private float _CurScore;
        private string _Word;
        #endregion 
        #region 
        /// <summary>
        /// All six start Visible, but GenerateResultVisible hides every one before showing those
        /// for the outcome, so these defaults matter only before LoadData.
        /// </summary>
        private Visibility _GradeOKVisible = Visibility.Visible;//成绩：正常
        private Visibility _SoGoodIconVisible = Visibility.Visible;
        private Visibility _AnywayBetterIconVisible = Visibility.Visible;
        private Visibility _TryAgainVisible = Visibility.Visible;//亲爱的，再来一次
        private Visibility _ComeAgainVisible = Visibility.Visible;
        private Visibility _SingleFinishVisible = Visibility.Visible;
        #endregion 
        #endregion 
        #region constructure
        public ResultThirdVM()
        {

        }
        #endregion 
        #region 
        /// <summary>
        /// conversion scales LastScore and CurScore when they are read. It defaults to 1; before
        /// LoadData runs the field is 0, so both read as 0.
        /// </summary>
        public void LoadData(Action<PageTypeEnum> callBack, string word, float lastScore, float curScore, Action<float, string> ReturnResult,int conversion=1)
        {
            // Set before the scores because the score getters multiply by it, and
            // GenerateResultVisible reads them at the end of this method.
            this.m_conversion = conversion;
            this.ChangePageAction = callBack;
            this.m_ReturnResult = ReturnResult;
            this.Word = word;
            this.LastScore = lastScore;
            this.CurScore = curScore;
            // The setters skip notification when the raw value is unchanged. Raising again here
            // refreshes bindings even then, for example when the same raw score arrives with a
            // different conversion.
            this.RaisePropertyChanged("Word");
            this.RaisePropertyChanged("LastScore");
            this.RaisePropertyChanged("CurScore");
            // Runs last so it sees the stored scores and conversion.
            this.GenerateResultVisible();
        }
        private void GenerateResultVisible()
        {
            string audioName = string.Empty;
            // Hides all six first so indicators from an earlier LoadData call never linger; each
            // branch then shows only its own set.
            this.GradeOKVisible = this.SoGoodIconVisible = this.AnywayBetterIconVisible = this.TryAgainVisible = this.ComeAgainVisible = this.SingleFinishVisible = Visibility.Hidden;
            // Uses the converted scores. Example: last 60, current 72 gives diff 12, which
            // counts as an improvement; an equal score falls into the retry branch.
            float diff = this.CurScore - this.LastScore;
            if (diff > 0)
            {
                audioName = @"praise_for_wonderful_performance.mp3";
                this.SingleFinishVisible = this.GradeOKVisible = Visibility.Visible;
                // The comparison uses the converted score and is strict: 90 shows the so-good
                // icon, while exactly 85 shows the anyway-better one.
                if (this.CurScore > 85)
                {
                    this.SoGoodIconVisible = Visibility.Visible;
                }
                else
                {
                    this.AnywayBetterIconVisible = Visibility.Visible;
                }
            }
            else
            {
                audioName = @"try_angain_for_more_performance.mp3";
                this.ComeAgainVisible = Visibility.Visible;
                this.TryAgainVisible=Visibility.Visible;
            }
            //评价音频文件只获取了名称，此处需要拼接成完整路径
            string audioFullPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Audios", audioName);
            MispronPopupModel.InitWavePlayer(audioFullPath, true);
            // Play acts on the shared GlobalUser.WavePlayer, so InitWavePlayer is called first
            // with the chosen file.
            GlobalUser.WavePlayer.Play();
        }
        #endregion
        #region 
        private int m_conversion = 0;
        public float LastScore
        {
            // Returns the stored score times m_conversion; for example, stored 0.72 with
            // conversion 100 reads 72. The setter compares and stores the raw value.
            get { return _LastScore*this.m_conversion; }
            set
            {
                if (_LastScore == value) { return; }
                _LastScore = value;
                RaisePropertyChanged("LastScore");
            }
        }
        public float CurScore
        {
            get { return _CurScore*this.m_conversion; }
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
            }
        }
        public string WordTrimended
        {
            // Computed from Word on every read; nothing is cached.
            get { return ConvertHelper.TrimEndPunctuation(this.Word); }
        }
        public Visibility GradeOKVisible
        {
            get { return _GradeOKVisible; }
            set
            {
                // No equality check here or in the five Visibility setters below, so every
                // assignment raises PropertyChanged, even with the same value.
                _GradeOKVisible = value;
                RaisePropertyChanged("GradeOKVisible");
            }
        }
        public Visibility SoGoodIconVisible
        {
            get { return _SoGoodIconVisible; }
            set
            {
                _SoGoodIconVisible = value;
                RaisePropertyChanged("SoGoodIconVisible");
            }
        }
        public Visibility AnywayBetterIconVisible
        {
            get { return _AnywayBetterIconVisible; }
            set
            {
                _AnywayBetterIconVisible = value;
                RaisePropertyChanged("AnywayBetterIconVisible");
            }
        }
        public Visibility TryAgainVisible
        {
            get { return _TryAgainVisible; }
            set
            {
                _TryAgainVisible = value;
                RaisePropertyChanged("TryAgainVisible");
            }
        }
        public Visibility ComeAgainVisible
        {
            get { return _ComeAgainVisible; }
            set
            {
                _ComeAgainVisible = value;
                RaisePropertyChanged("ComeAgainVisible");
            }
        }
        public Visibility SingleFinishVisible
        {
            get { return _SingleFinishVisible; }
            set
            {
                _SingleFinishVisible = value;
                RaisePropertyChanged("SingleFinishVisible");
            }
        }
        #endregion 
        #region Commands
        #region FinishCommand
        private RelayCommand<string> _FinishCommand;
        public RelayCommand<string> FinishCommand
        {
            get
            {
                // Created on first read and then cached, so every binding gets the same command
                // instance.
                return _FinishCommand
                        ?? (_FinishCommand = new RelayCommand<string>(
                                              param =>
                                              {
                                                  #region 结束单词的练习
                                                  // Uses the same converted scores as the result
                                                  // check, so 72 after 60 reports a progress of 12.
                                                  float curProgress = this.CurScore - this.LastScore;
                                                  // The result reaches the caller before the close
                                                  // message is sent.
                                                  m_ReturnResult?.Invoke(curProgress, this.WordTrimended);
                                                  // The payload is empty and only the token selects
                                                  // the listeners: recipients registered for string
                                                  // messages under CloseMessageModelTarget receive it.
                                                  Messenger.Default.Send<string>(string.Empty,MisSentencesPopupModel.CloseMessageModelTarget);
                                                  #endregion
                                              }));
            }
            set
            {
                if (_FinishCommand == value) { return; }
                _FinishCommand = value;
                RaisePropertyChanged("FinishCommand");
            }
        }
        #endregion FinishCommand
        #region ComeAgainCommand
        private RelayCommand<string> _ComeAgainCommand;

        /// <summary>
        /// Gets the ComeAgainCommand.
        /// </summary>
        public RelayCommand<string> ComeAgainCommand
        {
            get
            {
                return _ComeAgainCommand
                        ?? (_ComeAgainCommand = new RelayCommand<string>(
                                              param =>
                                              {
                                                  // Asks the host to show PageTypeEnum.Second. Before
                                                  // LoadData the callback is null, and the command
                                                  // does nothing.
                                                  ChangePageAction?.Invoke(PageTypeEnum.Second);
                                              }));
            }
        }
        #endregion ComeAgainCommand

        #endregion Commands
    }

}
