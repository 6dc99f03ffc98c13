/*
 * Code-behind for a view whose constructor only builds the XAML-declared element tree, with no
 * state or handlers of its own.
 */
using NAudio.Wave;
using Plugin.Exam.Qs.UtilityModels;
using Plugin.Exam.Qs.View.TransLatePopup;
using ST.Common;
using System.Timers;
using System.Windows;
using System.Windows.Input;


namespace Plugin.Exam.Qs.View
{
    /// <summary>
    ///     朗读句子界面--ReadSentence
    /// </summary>
    public partial class ReadSentenceView
    {
        public ReadSentenceView()
        {
            InitializeComponent();
        }
    }
}
