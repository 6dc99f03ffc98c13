/*
 * Code-behind whose constructor only loads the XAML-declared elements, adding no fields, events or
 * behaviour beyond that markup.
 */
using NAudio.Wave;
using Plugin.Exam.Qs.UtilityModels;
using ST.Common;
using System.Timers;
using System.Windows;
using System.Windows.Input;

namespace Plugin.Exam.Qs.View
{
    /// <summary>
    ///     SingleChoiceView.xaml 的交互逻辑
    /// </summary>
    public partial class SingleChoiceView
    {
        public SingleChoiceView()
        {
            InitializeComponent();
        }
    }
}
