/*
 * Abstract MVVM Light view model that makes popups implement Stop and LoadData.
 */
using GalaSoft.MvvmLight;

namespace Plugin.Exam.Qs.UtilityModels
{
    public abstract class MisPopupModelBase : ViewModelBase
    {
        public abstract void Stop();
        public abstract void LoadData();
    }
}
