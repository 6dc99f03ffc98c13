/*
 * Code-behind for a user control that, once loaded, requests playback of the first homework audio
 * and then holds keyboard focus; three handlers each set Focusable and call Focus.
 */
using GalaSoft.MvvmLight.Messaging;
using ST.Common;
using ST.Models;
using System;
using Framework.Logging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Plugin.Exam.Qs.HomWork.PhoneticLearn {
    /// <summary>
    /// TaskPhoneticLearnView.xaml 的交互逻辑
    /// </summary>
    public partial class TaskPhoneticLearnView : UserControl {
        #region __________ Life Cycle __________

        public TaskPhoneticLearnView() {
            InitializeComponent();

            // Focus waits for Loaded because the control is not in a visual tree while it is being
            // constructed.
            this.Loaded += new RoutedEventHandler( TaskPhoneticLearnView_Loaded );
            this.MouseEnter += new MouseEventHandler( TaskPhoneticLearnView_MouseEnter );

            this.IsKeyboardFocusedChanged += new DependencyPropertyChangedEventHandler( TaskPhoneticLearnView_IsKeyboardFocusedChanged );
        }

        private void TaskPhoneticLearnView_Loaded( object sender, RoutedEventArgs e ) {
            // Asks for the first audio once the view is loaded, on the token its view model listens on.
            Messenger.Default.Send<FirstPlayAudioMessage>( new FirstPlayAudioMessage( "" ), Plugin.Exam.Qs.Common.MessageToken.PlayHomeworkFirstAudio );

            // Focus does nothing on a non-focusable element, so Focusable is set first.
            this.Focusable = true;
            this.Focus();
        }

        private void TaskPhoneticLearnView_IsKeyboardFocusedChanged( object sender,
                            DependencyPropertyChangedEventArgs e ) {
            // This event fires on losing focus as well as on gaining it; on losing, focus is
            // pulled straight back.
            this.Focusable = true;
            this.Focus();
        }
        private void TaskPhoneticLearnView_MouseEnter( object sender, RoutedEventArgs e ) {
            // Hovering over the control also takes keyboard focus back to it.
            this.Focusable = true;
            this.Focus();
        }

        #endregion // __________ Life Cycle __________

    } // class
}
