/*
 * Code-behind that keeps keyboard focus on the control when it loads, when the mouse enters it and
 * whenever its keyboard focus changes. It sends no message.
 */
using GalaSoft.MvvmLight.Messaging;
using MELRERO.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Plugin.Exam.Qs.View
{
    public partial class ReciteTheTextView : UserControl
    {
        public ReciteTheTextView()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(this.ReciteTheTextView_Loaded);
            this.MouseEnter += new MouseEventHandler(this.ReciteTheTextView_MouseEnter);
            this.IsKeyboardFocusedChanged += ReciteTheTextView_IsKeyboardFocusedChanged;
        }

        /// <summary>
        /// This fires on both losing and gaining focus, so losing focus makes the control request
        /// focus again.
        /// </summary>
        void ReciteTheTextView_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Focusable = true;
            this.Focus();
        }

        private void ReciteTheTextView_Loaded(object sender, RoutedEventArgs e)
        {
            // Focusable must be set first, since a UserControl is not focusable by default and
            // Focus() would do nothing.
            this.Focusable = true;
            this.Focus();
        }

        void ReciteTheTextView_MouseEnter(object sender, RoutedEventArgs e)
        {
            this.Focusable = true;
            this.Focus();
        }
    }
}
