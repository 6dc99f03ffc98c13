/*
 * Key names compared against the command parameter on the word-reading homework: Space, Enter,
 * Right and Left.
 */
namespace Plugin.Exam.Qs.Common
{
    /// <summary>
    /// 读单词作业的快捷键命令（OperationInputCommand 的参数）
    /// </summary>
    public static class ShortCutKey
    {
        public const string PlayKey = "Space";
        public const string RecordKey = "Enter";
        public const string NextKey = "Right";
        public const string LastKey = "Left";
    }
}
