/*
 * Loads the embedded pronunciation-guide list on first use and keeps it for the life of the
 * process. FindWeakest scans every phoneme of every scored word and matches it to a guide by its
 * phonetic symbol. It keeps the lowest-scoring phoneme that falls under that guide's threshold.
 * PhonicsIndex then maps the phoneme's position to the position of its letter group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ST.Common.ToolsHelper;
using ST.Models.Score;

namespace ST.Common.Diagnosis
{
    /// <summary>
    /// 发音纠错引导表（随程序集嵌入的 Diagnosis/guides.json：标准音、常见错读音、阈值、引导文字、引导音频），
    /// 以及在评分结果中查找最需要纠正的音素。
    /// </summary>
    internal static class MispronGuides
    {
        private static List<PaperMispron> _guides;

        internal static List<PaperMispron> Guides
        {
            get
            {
                if (_guides == null)
                {
                    using (var stream = typeof(MispronGuides).Assembly.GetManifestResourceStream("ST.Common.Diagnosis.guides.json"))
                    using (var reader = new StreamReader(stream))
                    {
                        _guides = reader.ReadToEnd().FromJson<List<PaperMispron>>();
                    }
                }
                return _guides;
            }
        }

        /// <summary>
        /// 在所有单词的音素中找出低于其引导阈值、且得分（pronunciation × conversion）最低的一个，
        /// 返回该引导的副本：CurrentMispron.offset 为音素在单词音素中的序号，PredOffset 为其所在字母组合的序号。
        /// 没有低于阈值的音素时返回 null。
        /// </summary>
        internal static PaperMispron FindWeakest(List<WordsItem> words, int conversion, out WordsItem weakWord)
        {
            weakWord = null;
            PaperMispron found = null;
            float lowest = float.MaxValue;
            foreach (var word in words ?? new List<WordsItem>())
            {
                for (int i = 0; i < (word.phonemes?.Count ?? 0); i++)
                {
                    // Stress marks and digits are removed before matching, so "ˈæ" and "æ1" both
                    // look up "æ".
                    string phoneme = Regex.Replace(word.phonemes[i].phoneme ?? string.Empty, "[ˈˌ0-9]", "");
                    var guide = Guides.FirstOrDefault(g => g.target_phonetic == phoneme);
                    float score = word.phonemes[i].pronunciation * conversion;
                    // Phonemes with no guide or no threshold are skipped. A score equal to the
                    // current lowest is also skipped, so on ties the first phoneme found wins. For
                    // example, with a threshold of 60, scores of 55 and then 40 select the phoneme
                    // scoring 40.
                    if (guide?.threshold == null || score >= guide.threshold || score >= lowest)
                    {
                        continue;
                    }
                    lowest = score;
                    weakWord = word;
                    // The JSON round trip makes a copy, so setting CurrentMispron and PredOffset
                    // leaves the cached guide unchanged.
                    found = guide.ToJson().FromJson<PaperMispron>();
                    found.CurrentMispron = new Mispron { offset = i };
                    found.PredOffset = PhonicsIndex(word, i);
                }
            }
            return found;
        }

        /// <summary>
        /// 第 phonemeIndex 个音素所在字母组合的序号（按各组合的音素个数累计），找不到时为 -1
        /// </summary>
        private static int PhonicsIndex(WordsItem word, int phonemeIndex)
        {
            int end = 0;
            for (int k = 0; k < (word.phonics?.Count ?? 0); k++)
            {
                // Groups with no phonemes still count as one position. For example, groups with 1,
                // 2 and 0 phonemes end at 1, 3 and 4, so phoneme 2 maps to group 1 and phoneme 4
                // returns -1.
                end += Math.Max(1, word.phonics[k].phoneme?.Count ?? 0);
                if (phonemeIndex < end)
                {
                    return k;
                }
            }
            return -1;
        }
    }
}
