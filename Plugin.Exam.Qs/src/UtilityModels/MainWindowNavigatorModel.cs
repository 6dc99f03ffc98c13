/*
 * Pairs a view element with its view model, along with display options: whether to clear the
 * DataContext, whether to show full screen, and a callback for going back.
 */
using GalaSoft.MvvmLight;
using System;
using System.Windows;

namespace Plugin.Exam.Qs.UtilityModels
{
    public class MainWindowNavigatorModel
    {
        /// <summary>
        /// View and view model are set only here; their setters are private, so they stay fixed
        /// while the public option fields can still change.
        /// </summary>
        public MainWindowNavigatorModel(FrameworkElement viewElement,ViewModelBase viewModel)
        {
            ViewElement = viewElement;
            ViewModel = viewModel;
        }

        public FrameworkElement ViewElement { get; private set; }

        public ViewModelBase ViewModel { get; private set; }

        /// <summary>
        /// Page的弹窗元素，会把View的DataContext设置为空，让View中的内容强制刷新。默认为 true
        /// </summary>
        public bool ClearDataContext = true;

        /// <summary>
        /// 是否用新Windows全屏显示页面View，即 AnswerWindow，默认为 false，新版作业本不启用
        /// </summary>
        public bool Fullscreen = false;

        /// <summary>
        /// 点击Windows返回事件的回调
        /// </summary>
        public Action Backed = null;
    }
}
