/*
 * Runs the diagnosis synchronously inside the constructor. It parses the result's word JSON and
 * asks MispronGuides for the weakest phoneme, with scores multiplied by 1. It then invokes the
 * callback once before the constructor returns.
 */
using System;
using System.Collections.Generic;
using Framework.Logging;
using ST.Common.ToolsHelper;
using ST.Models.Score;

namespace ST.Common.Diagnosis
{
    /// <summary>
    /// 单词音素诊断：在评分结果中找出低于引导阈值的最弱音素，回调其纠错引导与评分的单词列表；
    /// 没有需要纠正的音素时回调 (null, null)。
    /// </summary>
    public class PhonemeDiagnosisWork
    {
        public PhonemeDiagnosisWork(ScoreRoot scoreRoot, Action<PaperMispron, List<WordsItem>> callback)
        {
            PaperMispron mispron = null;
            List<WordsItem> words = null;
            try
            {
                if (!string.IsNullOrEmpty(scoreRoot?.result?.words))
                {
                    words = scoreRoot.result.words.FromJson<List<WordsItem>>();
                    mispron = MispronGuides.FindWeakest(words, 1, out _);
                }
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("音素诊断异常", ex);
                mispron = null;
            }
            // Words are passed only together with a guide, so a parse failure and the case with no
            // weak phoneme both yield (null, null).
            callback?.Invoke(mispron, mispron == null ? null : words);
        }
    }
}
