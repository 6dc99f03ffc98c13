// Stand-in for the speech-scoring engine (Framework.Engine, outside code that can't be had). A plain
// engine that recognises no speech: every figure comes from the recording itself, its voiced time and
// loudness measured against the file's own noise floor and spread over the reference words in
// proportion to their length.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Framework.Engine.Models;
using NAudio.Wave;
using Newtonsoft.Json;

namespace Framework.Engine
{
    /// <summary>
    /// 评分引擎（替身）：读取 WAV 录音，按 20 ms 分帧，以文件自身的噪声底判断发声帧，
    /// 把发声时长与响度按词长分给参考文本的各个单词，给出 ScoreRoot 读取的评分 JSON。
    /// </summary>
    public static class SpeechEngine
    {
        private const double FrameSeconds = 0.02;

        /// <summary>每个字母至少应占的朗读时长（秒）：录音太短时，单词的应读区间超出发声部分。</summary>
        private const double SecondsPerLetter = 0.06;

        private static readonly Regex WordPattern = new Regex(@"[\p{L}\p{N}]+(?:'[\p{L}\p{N}]+)*");

        private static readonly Regex SentenceEnd = new Regex(@"(?<=[.!?;。！？；])");

        /// <summary>字母组合到音标（先试两个字母的组合，再试单个字母）。</summary>
        private static readonly Dictionary<string, string> Ipa = new Dictionary<string, string>
        {
            ["th"] = "θ", ["sh"] = "ʃ", ["ch"] = "tʃ", ["ng"] = "ŋ", ["ck"] = "k", ["ph"] = "f", ["wh"] = "w",
            ["ee"] = "iː", ["oo"] = "uː", ["ea"] = "iː", ["ai"] = "eɪ", ["ay"] = "eɪ", ["ou"] = "aʊ", ["ow"] = "əʊ",
            ["oi"] = "ɔɪ", ["oy"] = "ɔɪ", ["ar"] = "ɑː", ["er"] = "ɜː", ["ir"] = "ɜː", ["or"] = "ɔː", ["ur"] = "ɜː",
            ["a"] = "æ", ["b"] = "b", ["c"] = "k", ["d"] = "d", ["e"] = "e", ["f"] = "f", ["g"] = "g", ["h"] = "h",
            ["i"] = "ɪ", ["j"] = "dʒ", ["k"] = "k", ["l"] = "l", ["m"] = "m", ["n"] = "n", ["o"] = "ɒ", ["p"] = "p",
            ["q"] = "k", ["r"] = "r", ["s"] = "s", ["t"] = "t", ["u"] = "ʌ", ["v"] = "v", ["w"] = "w", ["x"] = "ks",
            ["y"] = "j", ["z"] = "z"
        };

        private static readonly HashSet<string> Vowels = new HashSet<string>
        {
            "æ", "e", "ɪ", "ɒ", "ʌ", "iː", "uː", "eɪ", "aʊ", "əʊ", "ɔɪ", "ɑː", "ɜː", "ɔː"
        };

        /// <summary>
        /// 给录音评分，返回评分结果 JSON 文本。分数按 parameter.Scale（0 按 100）缩放，取 Precision 的整数倍。
        /// 参考文本写成 "a|b" 时有几种可接受的答案：对每一种评分，取总分最高的结果。
        /// 文件不是可读的 WAV 时抛出异常。
        /// </summary>
        public static string Score(EngineStartUpSingleParameter parameter, string wavPath)
        {
            if (parameter.RefText != null && parameter.RefText.Contains("|"))
            {
                return parameter.RefText.Split('|').Select(answer =>
                {
                    var one = JsonConvert.DeserializeObject<EngineStartUpSingleParameter>(JsonConvert.SerializeObject(parameter));
                    one.RefText = answer;
                    return Score(one, wavPath);
                }).OrderByDescending(json => (double)Newtonsoft.Json.Linq.JObject.Parse(json)["result"]["overall"]).First();
            }
            double[] levels = ReadFrameLevels(wavPath);
            double threshold = VoiceThreshold(levels);
            int first = Array.FindIndex(levels, d => d > threshold);
            int last = Array.FindLastIndex(levels, d => d > threshold);
            double scale = parameter.Scale == 0 ? 100 : parameter.Scale;
            int precision = Math.Max(1, parameter.Precision);
            Func<double, int> figure = raw => (int)(Math.Round(raw * scale / precision) * precision);

            string refText = parameter.RefText ?? string.Empty;
            List<string> words = WordPattern.Matches(refText).Cast<Match>().Select(m => m.Value).ToList();
            int letters = words.Sum(w => Letters(w).Length);
            // The words are laid over the voiced stretch, or over the time they need at least.
            double start = first < 0 ? 0 : first;
            double spoken = first < 0 ? 0 : last + 1 - first;
            double length = Math.Max(spoken, letters * SecondsPerLetter / FrameSeconds);

            var wordResults = new List<object>();
            var details = new List<object>();
            double overallSum = 0, pronunciationSum = 0;
            int withVoice = 0;
            double position = start;
            foreach (string word in words)
            {
                string spelling = Letters(word);
                double end = position + length * spelling.Length / letters;
                var whole = Measure(levels, threshold, position, end);
                double overall = whole.Cover * (0.4 + 0.3 * whole.Steady + 0.3 * whole.Level);
                double pronunciation = whole.Cover * (0.5 + 0.5 * whole.Steady);
                overallSum += overall;
                pronunciationSum += pronunciation;
                if (whole.Cover >= 0.3) withVoice++;

                var phonics = new List<object>();
                var phonemes = new List<object>();
                var stress = new List<object>();
                double from = position;
                foreach (string group in Graphemes(spelling))
                {
                    double to = from + (end - position) * group.Length / spelling.Length;
                    var part = Measure(levels, threshold, from, to);
                    int score = figure(part.Cover * (0.5 + 0.5 * part.Steady));
                    string phoneme = Ipa.TryGetValue(group.ToLowerInvariant(), out string ipa) ? ipa : group;
                    if (stress.Count == 0 && Vowels.Contains(phoneme))
                    {
                        stress.Add(new { ref_stress = 1, phoneme_offset = phonemes.Count });
                    }
                    phonics.Add(new { spell = group, overall = score, phoneme = new[] { phoneme } });
                    phonemes.Add(new { phoneme, pronunciation = score });
                    from = to;
                }

                wordResults.Add(new
                {
                    word,
                    scores = new { overall = figure(overall), pronunciation = figure(pronunciation), stress },
                    phonics,
                    phonemes
                });
                details.Add(new { word, overall = figure(overall) });
                position = end;
            }

            // One entry per sentence of the reference text, holding its words' details in order.
            var sentences = new List<object>();
            int taken = 0;
            foreach (string sentence in SentenceEnd.Split(refText))
            {
                int count = WordPattern.Matches(sentence).Count;
                if (count == 0) continue;
                sentences.Add(new { details = details.Skip(taken).Take(count).ToList() });
                taken += count;
            }

            double meanOverall = words.Count == 0 ? 0 : overallSum / words.Count;
            double integrity = words.Count == 0 ? 0 : (double)withVoice / words.Count;
            double minutes = spoken * FrameSeconds / 60;
            var result = new
            {
                overall = figure(meanOverall),
                OverallActual = Math.Round(meanOverall * 100, 1),
                fluency = figure(Fluency(levels, threshold, first, last) * integrity),
                pronunciation = figure(words.Count == 0 ? 0 : pronunciationSum / words.Count),
                integrity = figure(integrity),
                speed = minutes == 0 ? 0 : (int)Math.Round(withVoice / minutes),
                words = wordResults,
                sentences
            };
            return JsonConvert.SerializeObject(new { result, audioUrl = wavPath });
        }

        /// <summary>每 20 ms 一帧的能量（dB，满幅为 0）。</summary>
        private static double[] ReadFrameLevels(string wavPath)
        {
            using (var reader = new WaveFileReader(wavPath))
            {
                ISampleProvider samples = reader.ToSampleProvider();
                int frame = Math.Max(1, (int)(reader.WaveFormat.SampleRate * FrameSeconds)) * reader.WaveFormat.Channels;
                var buffer = new float[frame];
                var levels = new List<double>();
                while (true)
                {
                    int count = 0, read;
                    while (count < frame && (read = samples.Read(buffer, count, frame - count)) > 0) count += read;
                    if (count == 0) break;
                    double energy = 0;
                    for (int i = 0; i < count; i++) energy += buffer[i] * buffer[i];
                    levels.Add(10 * Math.Log10(energy / count + 1e-12));
                    if (count < frame) break;
                }
                return levels.ToArray();
            }
        }

        /// <summary>
        /// 发声门限：噪声底（第 10 百分位）上 10 dB，但不高于响亮部分（第 95 百分位）下 6 dB，且不低于 -50 dB。
        /// </summary>
        private static double VoiceThreshold(double[] levels)
        {
            if (levels.Length == 0) return 0;
            double[] sorted = levels.OrderBy(d => d).ToArray();
            double floor = sorted[(int)(sorted.Length * 0.1)];
            double loud = sorted[(int)(sorted.Length * 0.95)];
            return Math.Max(-50, Math.Min(floor + 10, loud - 6));
        }

        /// <summary>
        /// 区间 [from, to)（以帧计，可超出文件）内：发声帧的比例、响度的平稳程度、响度高出门限的程度（均为 0–1）。
        /// </summary>
        private static (double Cover, double Steady, double Level) Measure(double[] levels, double threshold, double from, double to)
        {
            int a = (int)from;
            int b = Math.Max(a + 1, (int)Math.Ceiling(to));
            List<double> voiced = levels.Skip(a).Take(b - a).Where(d => d > threshold).ToList();
            if (voiced.Count == 0) return (0, 0, 0);
            double mean = voiced.Average();
            double deviation = Math.Sqrt(voiced.Average(d => (d - mean) * (d - mean)));
            return ((double)voiced.Count / (b - a), Math.Max(0, 1 - deviation / 20), Math.Min(1, (mean - threshold) / 20));
        }

        /// <summary>流利度（0–1）：发声段之间停顿所占的比例越小、各发声段越均匀，分数越高。</summary>
        private static double Fluency(double[] levels, double threshold, int first, int last)
        {
            if (first < 0) return 0;
            var runs = new List<int>();
            int run = 0;
            for (int i = first; i <= last + 1; i++)
            {
                if (i <= last && levels[i] > threshold) run++;
                else if (run > 0)
                {
                    runs.Add(run);
                    run = 0;
                }
            }
            double share = (double)runs.Sum() / (last + 1 - first);
            double mean = runs.Average();
            double deviation = Math.Sqrt(runs.Average(r => (r - mean) * (r - mean)));
            return 0.5 * share + 0.5 / (1 + deviation / mean);
        }

        /// <summary>字母组合：能组成上表中两个字母的组合时取两个字母，否则取一个。</summary>
        private static IEnumerable<string> Graphemes(string spelling)
        {
            for (int i = 0; i < spelling.Length;)
            {
                int size = i + 1 < spelling.Length && Ipa.ContainsKey(spelling.Substring(i, 2).ToLowerInvariant()) ? 2 : 1;
                yield return spelling.Substring(i, size);
                i += size;
            }
        }

        private static string Letters(string word)
        {
            return word.Replace("'", string.Empty);
        }
    }
}
