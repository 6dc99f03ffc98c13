/*
 * Popup model that stores a word, a score and an optional total score, and builds nothing until
 * LoadData creates a TransLateView bound to a new TransLateVM, publishes it through PronView and
 * then loads the view model. Dispose detaches the view from its data context and drops both
 * references, while Stop does nothing.
 */
using System;
using GalaSoft.MvvmLight;
using Plugin.Exam.Qs.UtilityModels;


namespace Plugin.Exam.Qs.View.TransLatePopup
{
    public class TransLateHub : MisPopupModelBase, IDisposable
    {
        private string m_word;
        private string m_score;
        private string m_totalScore;
        private TransLateView m_view;
        private TransLateVM m_model;
        /// <summary>
        /// totalScore is an empty string when omitted; all three values are handed unchanged to
        /// TransLateVM in LoadData.
        /// </summary>
        public TransLateHub(string word, string score, string totalScore = "")
        {
            m_word = word;
            m_score = score;
            m_totalScore = totalScore;
        }

        private object _PronView = null;

        public object PronView
        {
            get { return _PronView; }
            set
            {
                // Reference comparison skips the change notification when the same view object is
                // assigned again.
                if (_PronView == value)
                    return;
                _PronView = value;
                this.RaisePropertyChanged("PronView");
            }
        }

        public override void LoadData()
        {
            // Each call builds a fresh view and view model, replacing any created by an earlier
            // call.
            m_view = new TransLateView();
            m_model = new TransLateVM(m_word, m_score, m_totalScore);
            m_view.DataContext = m_model;
            // PronView is set before m_model.LoadData(), so anything bound to it gets the view
            // before its model has loaded.
            PronView = m_view;
            m_model.LoadData();
        }
        public override void Stop()
        {
        }

        public void Dispose()
        {
            // Clearing DataContext unbinds the view from the view model; calling Dispose before
            // LoadData does nothing, as both fields are still null.
            if (m_view != null)
            {
                m_view.DataContext = null;
                m_view = null;
            }
            if (m_model != null)
            {
                m_model = null;
            }
      }
    }
}
