/*
 * Keeps keyboard input on this control by focusing itself when it loads, when the mouse enters,
 * and whenever its keyboard-focus state changes. Each handler sets Focusable first, because WPF's
 * Focus() does nothing on an element that can't take focus.
 */
using System.Windows;
using System.Windows.Controls;

using System.Web.Security;
using System.Windows.Controls.Primitives;



namespace Plugin.Exam.Qs.HomWork.WordWrite
{
    /// <summary>
    /// Interaction logic for TaskWordWriteView.xaml
    /// </summary>
    public partial class TaskWordWriteView : UserControl
    {

        public TaskWordWriteView()
        {
            InitializeComponent();
            this.MouseEnter += TaskWordWriteView_MouseEnter;
            this.Loaded += TaskWordWriteView_Loaded;
            this.IsKeyboardFocusedChanged += TaskWordWriteView_IsKeyboardFocusedChanged;
            
        }

        /// <summary>
        /// Fires on both gaining and losing focus, so losing focus immediately calls Focus() again.
        /// </summary>
        void TaskWordWriteView_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Focusable = true;
            this.Focus();
        }
        void TaskWordWriteView_Loaded(object sender, RoutedEventArgs e)
        {

            this.Focusable = true;
            this.Focus();
           

        }
        /// <summary>
        /// Taking RoutedEventArgs still fits the MouseEnter event, because delegate parameters
        /// accept a base type of MouseEventArgs.
        /// </summary>
        void TaskWordWriteView_MouseEnter(object sender, RoutedEventArgs e)
        {
            //控件聚焦以获取键盘
          
            this.Focusable = true;
            this.Focus();
            
        }
        
    }
}
