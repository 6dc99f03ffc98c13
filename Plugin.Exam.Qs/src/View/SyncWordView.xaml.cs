/*
 * Pulls keyboard focus onto this view on load, on mouse entry and on any keyboard-focus change,
 * and on each load sends a FirstPlayAudioMessage with an empty string through the default
 * messenger.
 */
using Plugin.Exam.Qs.Common;
using System.Windows;

namespace Plugin.Exam.Qs.View
{
    /// <summary>
    ///     SyncWordView.xaml 的交互逻辑
    /// </summary>
    public partial class SyncWordView
    {
        public SyncWordView()
        {
            InitializeComponent();
            MouseEnter += SyncWordView_MouseEnter;
            IsKeyboardFocusedChanged += SyncWordView_IsKeyboardFocusedChanged;
            Loaded += SyncWordView_Loaded;
        }

        private void SyncWordView_Loaded(object sender, RoutedEventArgs e)
        {
            // Only recipients registered for FirstPlayAudioMessage under the same
            // Constants.SyncFirstPlayAudio token receive this, and it is sent before the view
            // takes focus.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<FirstPlayAudioMessage>(new FirstPlayAudioMessage(""), Constants.SyncFirstPlayAudio);
            Focusable = true;
            base.Focus();
        }
        private void SyncWordView_IsKeyboardFocusedChanged(object sender,
            DependencyPropertyChangedEventArgs e)
        {
            Focusable = true;
            base.Focus();
        }

        private void SyncWordView_MouseEnter(object sender, RoutedEventArgs e)
        {
            this.Focusable = true;
            base.Focus();
        }
    }
}
