/*
 * Integer score-kind codes, numbered 1 to 10 in declaration order. Because they are const, their
 * values are compiled into each caller, so changing one means rebuilding every assembly that uses
 * it.
 */
namespace Plugin.Exam.Qs.Common
{
    /// <summary>
    /// 作业完成时记入 GlobalUser.DoneScore 的得分方式，以及提交评分时的 score_type
    /// </summary>
    public static class ScoreType
    {
        public const int Task = 1;
        public const int RScore = 2;
        public const int Unlock = 3;
        public const int OralSecurity = 4;
        public const int AutoScoreShowList = 5;
        public const int qsScoreGot = 6;
        public const int ERROR = 7;
        public const int Homework = 8;
        public const int SyncSoundMarkScoreType = 9;
        public const int exam = 10;
    }
}
