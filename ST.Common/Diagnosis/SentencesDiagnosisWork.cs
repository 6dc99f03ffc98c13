using System;
using System.Collections.Generic;
using Framework.Logging;
using ST.Common.ToolsHelper;
using ST.Models.Score;

namespace ST.Common.Diagnosis
{
    /// <summary>
    /// 句子诊断：在句子各单词中找出低于引导阈值的最弱音素，回调该单词、音素所在的字母组合和纠错引导；
    /// 没有需要纠正的音素时回调 (null, null, null)。
    /// </summary>
    public class SentencesDiagnosisWork
    {
        /// <param name="conversion">分数换算：音素得分乘以该值后与阈值比较</param>
        public SentencesDiagnosisWork(ScoreRoot scoreRoot, Action<WordsItem, Phonics, PaperMispron> callback, int conversion)
        {
            WordsItem word = null;
            Phonics phonics = null;
            PaperMispron mispron = null;
            try
            {
                if (!string.IsNullOrEmpty(scoreRoot?.result?.words))
                {
                    var words = scoreRoot.result.words.FromJson<List<WordsItem>>();
                    mispron = MispronGuides.FindWeakest(words, conversion, out word);
                    if (mispron != null && mispron.PredOffset >= 0)
                    {
                        phonics = word.phonics[mispron.PredOffset];
                    }
                }
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("句子发音诊断异常", ex);
                word = null;
                mispron = null;
            }
            callback?.Invoke(word, phonics, mispron);
        }
    }
}
