/*
 * A WPF control that, once loaded, sends a message asking for the first audio to play
 * automatically and then keeps keyboard focus on itself, taking it back when the mouse enters or
 * its keyboard-focus state changes.
 */
using System.Windows.Controls;
using System.Windows;
using Plugin.Exam.Qs.OnlineModel;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Input;
using ST.Common;
using System.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using ST.Models;

namespace Plugin.Exam.Qs.HomWork.WordRead
{
    public partial class TaskWordView : UserControl
    {


        public TaskWordView()
        {
            this.InitializeComponent();

            // 添加Loaded事件
            this.Loaded += new RoutedEventHandler(TaskWordView_Loaded);

            //------处理蒙版文字获取焦点的问题-------------
            this.MouseEnter += new MouseEventHandler(TaskWordView_MouseEnter);
            // This event fires on both gaining and losing keyboard focus, so when focus moves
            // elsewhere the handler pulls it back.
            this.IsKeyboardFocusedChanged += new DependencyPropertyChangedEventHandler(TaskWordView_IsKeyboardFocusedChanged);

        }

        #region 加载
        /// <summary>
        /// 加载事件：通知播放首段音频并获取焦点
        /// </summary>
        void TaskWordView_Loaded(object sender, RoutedEventArgs e)
        {
            // Only recipients registered on the default messenger with this token receive the
            // message; its text is empty.
            Messenger.Default.Send<FirstPlayAudioMessage>(new FirstPlayAudioMessage(""), Messenger_JianTingShi.AutoPlayAudioMessage);

            // Focus() does nothing unless the element is focusable, so this must come first.
            this.Focusable = true;
            this.Focus();
        }
        #endregion

        #region 焦点
        /// <summary>
        /// 获得焦点事件
        /// </summary>
        private void TaskWordView_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Focusable = true;
            this.Focus();
        }

        /// <summary>
        /// 鼠标进入事件
        /// </summary>
        private void TaskWordView_MouseEnter(object sender, RoutedEventArgs e)
        {
            this.Focusable = true;
            this.Focus();
        }
        #endregion

    }
}
