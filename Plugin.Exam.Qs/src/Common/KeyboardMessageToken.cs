/*
 * Key names passed as the command parameter on the text-recitation page: Space, Right and Left.
 */
namespace Plugin.Exam.Qs.Common
{
    /// <summary>
    /// 背课文练习的键盘命令（OperationInputCommand 的参数）
    /// </summary>
    public static class KeyboardMessageToken
    {
        public const string PLAY = "Space";
        public const string RIGHT = "Right";
        public const string LEFT = "Left";
    }
}
