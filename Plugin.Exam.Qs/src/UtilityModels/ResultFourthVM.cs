/*
 * Drives a result page that compares a word's score before and after practice. LoadData stores the
 * scores and callbacks, and GenerateResultVisible then chooses which banners and icons are visible
 * and plays a matching local sound. FinishCommand sends the close-popup message and hands the
 * score gain to the caller, while ComeAgainCommand asks the owner for the third page. Scores are
 * stored raw and multiplied by m_conversion on every read, so the conversion must be set before
 * anything reads them.
 */
using GalaSoft.MvvmLight;
using System;
using Plugin.Exam.Qs.Common;

namespace Plugin.Exam.Qs.UtilityModels
{
    public class ResultFourthVM : ViewModelBase
    {
        public void LoadData(Action<PageTypeEnum> callBack, string word, float lastScore, float curScore, Action<float> ReturnResult, int conversion = 1)
        {
            // Assigned before the scores so that the property change notifications below already
            // see the scaled values.
            this.m_conversion = conversion;
            ChangePageAction = callBack;
            m_ReturnResult = ReturnResult;
            Word = word;
            LastScore = lastScore;
            CurScore = curScore;
            // Raised explicitly because the setters notify only when the raw value changes, while
            // the values that bindings read also depend on m_conversion.
            RaisePropertyChanged("Word");
            RaisePropertyChanged("LastScore");
            RaisePropertyChanged("CurScore");
            GenerateResultVisible();

        }

        private void GenerateResultVisible()
        {
            var audioName = string.Empty;
            // The gain is computed from scaled scores. With last 60 and current 72 at conversion 1
            // the gain is 12: the finish and grade banners show with the better icon (72 is not
            // above 85) and APPCHON79.wav plays. A gain of 0 or less shows the try-again pair and
            // plays APPCHON78.wav. The 85 limit applies to the scaled value, so at conversion 2 a
            // stored 45 reads as 90 and shows the so-good icon.
            var increaseScore = CurScore - LastScore;
            // All six flags are collapsed first so that a repeated call leaves only the current
            // branch's elements visible.
            this.GradeOKVisible = this.ComeAgainVisible = this.SingleFinishVisible = this.AnywayBetterIconVisible = this.SoGoodIconVisible = this.TryAgainVisible = System.Windows.Visibility.Collapsed;
            if (increaseScore > 0)
            {
                this.SingleFinishVisible = this.GradeOKVisible = System.Windows.Visibility.Visible;
                audioName = "APPCHON79.wav";
                if (CurScore > 85)
                    this.SoGoodIconVisible = System.Windows.Visibility.Visible;
                else
                    this.AnywayBetterIconVisible = System.Windows.Visibility.Visible;
            }
            else
            {
                audioName = "APPCHON78.wav";
                this.ComeAgainVisible = this.TryAgainVisible = System.Windows.Visibility.Visible;

            }
            // The sound comes from Resources/Music under the application base directory and is
            // played through the shared player.
            MispronPopupModel.InitWavePlayer(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources/Music/", audioName), true);
            ST.Common.GlobalUser.WavePlayer.Play();
        }

        private Action<float> m_ReturnResult;
        private Action<PageTypeEnum> ChangePageAction;
        private float _LastScore;
        public float LastScore
        {
            get
            {
                return _LastScore * m_conversion; //1 = 分数   2 = 星星数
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
                return _CurScore * m_conversion; //1 = 分数   2 = 星星数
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
            get
            {
                return _Word;
            }
            set
            {
                if (_Word != value)
                {
                    _Word = value;
                    RaisePropertyChanged("Word");
                }
            }
        }

        /// <summary>
        /// The visibility setters raise PropertyChanged on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        private System.Windows.Visibility _GradeOKVisible;

        public System.Windows.Visibility GradeOKVisible
        {
            get { return _GradeOKVisible; }
            set
            {
                _GradeOKVisible = value;
                RaisePropertyChanged("GradeOKVisible");
            }
        }
        private System.Windows.Visibility _SoGoodIconVisible;

        public System.Windows.Visibility SoGoodIconVisible
        {
            get { return _SoGoodIconVisible; }
            set
            {
                _SoGoodIconVisible = value;
                RaisePropertyChanged("SoGoodIconVisible");
            }
        }
        private System.Windows.Visibility _AnywayBetterIconVisible;

        public System.Windows.Visibility AnywayBetterIconVisible
        {
            get { return _AnywayBetterIconVisible; }
            set
            {
                _AnywayBetterIconVisible = value;
                RaisePropertyChanged("AnywayBetterIconVisible");
            }
        }
        private System.Windows.Visibility _TryAgainVisible;

        public System.Windows.Visibility TryAgainVisible
        {
            get { return _TryAgainVisible; }
            set
            {
                _TryAgainVisible = value;
                RaisePropertyChanged("TryAgainVisible");
            }
        }
        private System.Windows.Visibility _ComeAgainVisible;

        public System.Windows.Visibility ComeAgainVisible
        {
            get { return _ComeAgainVisible; }
            set
            {
                _ComeAgainVisible = value;
                RaisePropertyChanged("ComeAgainVisible");
            }
        }
        private System.Windows.Visibility _SingleFinishVisible;

        public System.Windows.Visibility SingleFinishVisible
        {
            get { return _SingleFinishVisible; }
            set
            {
                _SingleFinishVisible = value;
                RaisePropertyChanged("SingleFinishVisible");
            }
        }




        private GalaSoft.MvvmLight.Command.RelayCommand<string> _FinishCommand;
        public GalaSoft.MvvmLight.Command.RelayCommand<string> FinishCommand
        {
            get
            {
                return _FinishCommand ?? (_FinishCommand = new GalaSoft.MvvmLight.Command.RelayCommand<string>(
                    (s) =>
                    {
                        // The close message is sent before the gain is reported. The gain uses
                        // scaled scores, so stored 40 and 45 at conversion 2 give 10.
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>(string.Empty, NavigatorToken.closeMispronPopup);
                        var increaseScore = CurScore - LastScore;
                        m_ReturnResult?.Invoke(increaseScore);
                    }));
            }
            set
            {
                if (_FinishCommand != value)
                {
                    _FinishCommand = value;
                    RaisePropertyChanged("FinishCommand");
                }
            }
        }


        private GalaSoft.MvvmLight.Command.RelayCommand<string> _ComeAgainCommand;

        public GalaSoft.MvvmLight.Command.RelayCommand<string> ComeAgainCommand
        {
            get
            {
                return _ComeAgainCommand ?? (_ComeAgainCommand = new GalaSoft.MvvmLight.Command.RelayCommand<string>(
                    (s) =>
                    {
                        // Passes the third page to the owner's callback. Nothing happens if
                        // LoadData has not supplied one.
                        ChangePageAction?.Invoke(PageTypeEnum.Third);
                    }));
            }
        }

        /// <summary>
        /// Starts at 0, so both score getters return 0 until LoadData sets the conversion.
        /// </summary>
        int m_conversion = 0;
    }
}
