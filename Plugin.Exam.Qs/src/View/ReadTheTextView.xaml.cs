/*
 * Code-behind that sends a FirstPlayAudioMessage under the "FirstPlayAudio" token once the control
 * loads. It also pulls keyboard focus to the control on load, on mouse entry and on any focus
 * change.
 */
using GalaSoft.MvvmLight.Messaging;
using MELRERO.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Plugin.Exam.Qs.View
{
    public partial class ReadTheTextView : UserControl
    {
        public ReadTheTextView()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(this.ReadTheTextView_Loaded);
            // The handler takes RoutedEventArgs, which MouseEventHandler accepts because
            // MouseEventArgs derives from it.
            this.MouseEnter += new MouseEventHandler(this.ReadTheTextView_MouseEnter);
            this.IsKeyboardFocusedChanged += ReadTheTextView_IsKeyboardFocusedChanged;
        }

        private void ReadTheTextView_Loaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new FirstPlayAudioMessage(string.Empty), "FirstPlayAudio");
            // A UserControl is not focusable by default, and Focus() has no effect on a
            // non-focusable element.
            this.Focusable = true;
            this.Focus();
        }
        /// <summary>
        /// This fires on losing focus as well as gaining it, so losing focus triggers a request to
        /// take it back.
        /// </summary>
        void ReadTheTextView_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Focusable = true;
            this.Focus();
        }

        void ReadTheTextView_MouseEnter(object sender, RoutedEventArgs e)
        {
            this.Focusable = true;
            this.Focus();
        }
    }
}
