/*
 * Keeps this view focusable and pulls keyboard focus onto it when it loads, when the mouse enters
 * it, and whenever its keyboard-focus state changes.
 */
using System.Windows;


namespace Plugin.Exam.Qs.View
{
    /// <summary>
    ///     朗读句子界面
    /// </summary>
    public partial class SyncSoundMarkView
    {
        public SyncSoundMarkView()
        {
            InitializeComponent();
            MouseEnter += SyncSoundMarkView_MouseEnter;
            Loaded += SyncSoundMarkView_Loaded;
            IsKeyboardFocusedChanged += SyncSoundMarkView_IsKeyboardFocusedChanged;
        }

        private void SyncSoundMarkView_IsKeyboardFocusedChanged(object sender,
            DependencyPropertyChangedEventArgs e)
        {
            // This event fires on losing focus as well as gaining it, so focus that leaves the
            // view is requested straight back; Focusable is set first because Focus() returns
            // false on a non-focusable element.
            Focusable = true;
            base.Focus();
        }
        private void SyncSoundMarkView_Loaded(object sender, RoutedEventArgs e)
        {
            Focusable = true;
            base.Focus();
        }

        private void SyncSoundMarkView_MouseEnter(object sender, RoutedEventArgs e)
        {
            this.Focusable = true;
            base.Focus();
        }
    }
}
