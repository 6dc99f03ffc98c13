namespace ST.Models.Api
{
    /// <summary>
    /// Question type of an exam in the exam list; the JSON gives its number. No named value is
    /// read by the code.
    /// </summary>
    public enum QsType
    {
    }

    /// <summary>
    /// One entry of ExamListItem.examDetailList; none of its fields is read by the code.
    /// </summary>
    public class ExamDetailListItem
    {
    }
}
