/*
 * The three pages of the pronunciation-correction popup, from first to third.
 */
namespace Plugin.Exam.Qs.UtilityModels
{
    /// <summary>
    /// 发音纠正弹窗的页：第一页、第二页、第三页
    /// </summary>
    public enum PageTypeEnum
    {
        first,
        Second,
        Third
    }
}
