/*
 * Code-behind that, on load, sends a FirstPlayAudioMessage with an empty string under the
 * "NetPlayBackStopMessage" token. It also draws keyboard focus to the control on load, on mouse
 * entry and on every focus change.
 */
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Plugin.Exam.Qs.View
{
    /// <summary>
    /// SyncPhoneticLearnView.xaml 的交互逻辑
    /// </summary>
    public partial class SyncPhoneticLearnView : UserControl
    {
        public SyncPhoneticLearnView()
        {
            InitializeComponent();
            // The mouse handler's RoutedEventArgs parameter fits MouseEventHandler because
            // MouseEventArgs derives from RoutedEventArgs.
            this.MouseEnter += new MouseEventHandler(SyncPhoneticLearnView_MouseEnter);
            this.Loaded += new RoutedEventHandler(SyncPhoneticLearnView_Loaded);
            this.IsKeyboardFocusedChanged += SyncPhoneticLearnView_IsKeyboardFocusedChanged;
        }

        /// <summary>
        /// The message is sent before the control takes focus.
        /// </summary>
        void SyncPhoneticLearnView_Loaded(object sender, RoutedEventArgs e)
        {
            // The token must match the view model's registration, or the message reaches no one.
            Messenger.Default.Send(new FirstPlayAudioMessage(string.Empty), "NetPlayBackStopMessage");
            // Without Focusable set, Focus() on a UserControl has no effect.
            this.Focusable = true;
            this.Focus();
        }
        /// <summary>
        /// This runs when focus is lost as well as gained, so losing focus leads to an immediate
        /// request to regain it.
        /// </summary>
        void SyncPhoneticLearnView_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Focusable = true;
            this.Focus();
        }
        void SyncPhoneticLearnView_MouseEnter(object sender, RoutedEventArgs e)
        {
            this.Focusable = true;
            this.Focus();
        }
    }
}
