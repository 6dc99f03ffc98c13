namespace Plugin.Exam.Qs.Common
{
    /// <summary>
    /// 数字键命令（OperationInputCommand 的参数）：1 播放、2 录音、3 下一题、4 上一题
    /// </summary>
    public static class KeyBoardCommand
    {
        public const string Num_1 = "D1";
        public const string Num_2 = "D2";
        public const string Num_3 = "D3";
        public const string Num_4 = "D4";
    }
}
