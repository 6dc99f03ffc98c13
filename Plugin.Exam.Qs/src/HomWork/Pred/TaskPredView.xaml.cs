/*
 * A user control that claims keyboard focus when it loads, when the mouse enters it and whenever
 * its keyboard focus state changes. On load it also broadcasts an audio message.
 */
using GalaSoft.MvvmLight.Messaging;
using ST.Common;
using System.Windows.Controls;
using System.Windows;

namespace Plugin.Exam.Qs.HomWork.Pred
{
    /// <summary>
    /// TaskPredView.xaml 的交互逻辑
    /// </summary>
    public partial class TaskPredView : UserControl
    {
        public TaskPredView()
        {
            InitializeComponent();
            this.MouseEnter += TaskPredView_MouseEnter;
            this.IsKeyboardFocusedChanged += TaskPredView_IsKeyboardFocusedChanged;
            this.Loaded += TaskPredView_Loaded;
        }

        private void TaskPredView_Loaded(object sender, RoutedEventArgs e)
        {
            // Only recipients registered with the same resource-string token receive this
            // empty-argument message.
            Messenger.Default.Send(new FirstPlayAudioMessage(""), StringResources.Get(734));
            // Focusable is set before Focus because WPF refuses focus to non-focusable elements.
            this.Focusable = true;
            this.Focus();
        }

        private void TaskPredView_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Focusable = true;
            this.Focus();
        }

        private void TaskPredView_MouseEnter(object sender, RoutedEventArgs e)
        {
            this.Focusable = true;
            this.Focus();
        }
    }
}
