/*
 * Grabs keyboard focus on load, on mouse entry and on every keyboard-focus change, and each Loaded
 * event broadcasts a FirstPlayAudioMessage under Constants.SyncFirstPlayAudio, the same token the
 * word view uses.
 */
using GalaSoft.MvvmLight.Messaging;
using NAudio.Wave;
using Plugin.Exam.Qs.Common;
using Plugin.Exam.Qs.UtilityModels;
using ST.Common;
using System.Timers;
using System.Windows;
using System.Windows.Input;

namespace Plugin.Exam.Qs.View
{
    /// <summary>
    ///     SyncWordWriteView.xaml 的交互逻辑
    /// </summary>
    public partial class SyncWordWriteView
    {
        public SyncWordWriteView()
        {
            InitializeComponent();
            MouseEnter += SyncWordWriteView_MouseEnter;
            IsKeyboardFocusedChanged += SyncWordWriteView_IsKeyboardFocusedChanged;
            Loaded += SyncWordWriteView_Loaded;
        }

        /// <summary>
        /// Runs on losing focus as well as gaining it, so focus moved elsewhere is claimed back at
        /// once; Focusable is set before Focus() because Focus() returns false on a non-focusable
        /// element.
        /// </summary>
        private void SyncWordWriteView_IsKeyboardFocusedChanged(object sender,DependencyPropertyChangedEventArgs e)
        {
            Focusable = true;
            base.Focus();
        }
        private void SyncWordWriteView_Loaded(object sender, RoutedEventArgs e)
        {
            // Each Loaded event sends the first-play signal on Constants.SyncFirstPlayAudio, so
            // re-adding the view to the tree sends it again.
            Messenger.Default.Send<FirstPlayAudioMessage>(new FirstPlayAudioMessage(""), Constants.SyncFirstPlayAudio);
            Focusable = true;
            base.Focus();
        }

        /// <summary>
        /// Merely hovering the view takes keyboard focus away from whatever control held it.
        /// </summary>
        private void SyncWordWriteView_MouseEnter(object sender, RoutedEventArgs e)
        {
            this.Focusable = true;
            base.Focus();
        }
    }
}
