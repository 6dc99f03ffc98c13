/*
 * Holds the state that a WPF dialog binds to: visibility, title, content lines, button captions
 * and cancel-button visibility. Each setter raises PropertyChanged under its own name. The two
 * commands are built on first use and call whichever ConfirmAction or CancelAction delegate is set
 * when they run. A caller sets the text and delegates, then sets DialogVisible.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace MELRERO.Common
{
    public class SimpleDialogVM : ViewModelBase
    {
        /// <summary>
        /// Starts Hidden, so nothing shows until a caller sets it to Visible.
        /// </summary>
        private Visibility _DialogVisible = Visibility.Hidden;
        public Visibility DialogVisible
        {
            get { return _DialogVisible; }
            set
            {
                _DialogVisible = value;
                // The string must match the property name exactly or bindings never refresh; it is
                // raised even when the value is unchanged.
                RaisePropertyChanged("DialogVisible");
            }
        }

        private string _TitleText;
        public string TitleText
        {
            get { return _TitleText; }
            set
            {
                _TitleText = value;
                RaisePropertyChanged("TitleText");
            }
        }

        private List<string> _ContentList;
        /// <summary>
        /// Only assigning a new list notifies bindings; editing the current list in place does not.
        /// </summary>
        public List<string> ContentList
        {
            get { return _ContentList; }
            set
            {
                _ContentList = value;
                RaisePropertyChanged("ContentList");
            }
        }

        private string _DialogConfirmContent;
        public string DialogConfirmContent
        {
            get { return _DialogConfirmContent; }
            set
            {
                _DialogConfirmContent = value;
                RaisePropertyChanged("DialogConfirmContent");
            }
        }

        private string _DialogCancleContent;
        public string DialogCancleContent
        {
            get { return _DialogCancleContent; }
            set
            {
                _DialogCancleContent = value;
                RaisePropertyChanged("DialogCancleContent");
            }
        }

        /// <summary>
        /// Defaults to Visibility.Visible, the enum's zero value, so the cancel button shows unless
        /// hidden.
        /// </summary>
        private Visibility _CancelButtonVisible;
        public Visibility CancelButtonVisible
        {
            get { return _CancelButtonVisible; }
            set
            {
                _CancelButtonVisible = value;
                RaisePropertyChanged("CancelButtonVisible");
            }
        }

        private RelayCommand<string> _ConfirmCommand;
        public RelayCommand<string> ConfirmCommand
        {
            get
            {
                // Created once and cached; the string argument is ignored, and with no can-execute
                // check the command is always enabled.
                return _ConfirmCommand ?? (_ConfirmCommand = new RelayCommand<string>(s => {
                    // Read at execution time, so the delegate may be set after binding; when it is
                    // unset, a click does nothing.
                    if (ConfirmAction != null)
                    {
                        ConfirmAction();
                    }
                }));
            }
        }

        private RelayCommand<string> _CancelCommand;
        public RelayCommand<string> CancelCommand
        {
            get
            {
                return _CancelCommand ?? (_CancelCommand = new RelayCommand<string>(s => {
                    if (CancelAction != null)
                    {
                        CancelAction();
                    }
                }));
            }
        }

        /// <summary>
        /// Plain public fields that the owner assigns; they do not raise change notification.
        /// </summary>
        public Action ConfirmAction;
        public Action CancelAction;

    }
}
