/*
 * Holds one character slot of an answer, linked to the slots around it through LastModel and
 * NextModel, and gives WPF bindings an underline whose visibility and colour come from its text
 * and focus. Setting Character or Focused raises change notices for the values derived from them,
 * and BackUp uses the links for backspace: it first clears this slot, then steps back into the
 * previous one.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;


namespace Plugin.Exam.Qs.UtilityModels
{
    public class CharacterModel : INotifyPropertyChanged
    {
        public int Index;

        public CharacterModel LastModel;

        public CharacterModel NextModel;

        private string _Character;

        public string Character
        {
            get { return _Character; }
            set
            {
                _Character = value;
                OnPropertyChanged(nameof(UnderLineVisible));
                OnPropertyChanged(nameof(Character));
            }
        }

        private string m_underStokeFocused = "#FF19B468";

        private string m_underStokeNormal = "#FF999999";
        public string CorrectCharacter;

        private bool _Focused;

        public bool Focused
        {
            get { return _Focused; }
            set
            {
                _Focused = value;
                OnPropertyChanged(nameof(UnderLineVisible));
                OnPropertyChanged(nameof(UnderLineStroke));
            }
        }

        /// <summary>
        /// The underline shows only while the slot is empty; Hidden keeps its layout space, so the
        /// cell keeps its size as characters are typed.
        /// </summary>
        public Visibility UnderLineVisible => string.IsNullOrEmpty(Character) ? Visibility.Visible : Visibility.Hidden;

        public string UnderLineStroke => Focused ? m_underStokeFocused : m_underStokeNormal;

        public bool IsCorrect
        {
            // Ordinal string equality, so case must match exactly; if both values are null the
            // slot counts as correct, but an empty Character against a null answer does not.
            get { return CorrectCharacter == Character; }
        }

        public void BackUp()
        {
            if (!string.IsNullOrEmpty(Character))
            {
                Character = string.Empty;
            }
            else
            {
                // Backspace on an empty slot clears the previous slot and moves focus there; the
                // first slot has no LastModel, so nothing happens.
                if(LastModel==null)
                    return;
                LastModel.Character = string.Empty;
                Focused = false;
                LastModel.Focused = true;
            }
        }
    #region 事件相关

    /// <summary>
    /// 事件
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private PropertyChangedEventHandler _detailAttributDataChanged;
    /// <summary>
    /// 注册/组册事件
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            var oldHandler = _detailAttributDataChanged;

            PropertyChangedEventHandler comparand;
            // Lock-free update: the handler is combined with the list last read, and the loop
            // retries if another thread replaced the field in between, so no subscription is lost.
            do
            {
                comparand = oldHandler;
                var newHandler = (PropertyChangedEventHandler) Delegate.Combine(comparand, value);
                oldHandler = System.Threading.Interlocked.CompareExchange(ref _detailAttributDataChanged,
                                          newHandler, comparand);
            } while ((object)oldHandler != (object)comparand);
        }
        remove
        {
            var oldHandler = _detailAttributDataChanged;

            PropertyChangedEventHandler comparand;
            do
            {
                comparand = oldHandler;
                var newHandler = (PropertyChangedEventHandler)Delegate.Remove(comparand, value);
                oldHandler = System.Threading.Interlocked.CompareExchange(ref _detailAttributDataChanged,
                                          newHandler, comparand);
            } while ((object)oldHandler != (object)comparand);
        }
    }

    /// <summary>
    /// 发送事件
    /// </summary>
    /// <param name="propertyName"></param>
    public void OnPropertyChanged(string propertyName)
    {
        // The null-conditional reads the field only once, so a handler removed on another thread
        // cannot cause a null call.
        _detailAttributDataChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
    }
}
