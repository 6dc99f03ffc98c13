/*
 * Exercises ST.Common helpers end to end: text conversions, the selected-paper result list, HMAC
 * signing, phoneme diagnosis, the scoring engine wrapper and WebApiProxy calls. ServerFixture
 * starts an in-process HTTP server on a free loopback port once for the test class. It writes that
 * address into ServerConfigInfo.WebApiServer before any test runs, so WebApiProxy requests reach
 * it, and disposing it closes the listener. Word, Words and Score build the JSON shapes the
 * scoring code parses, so the diagnosis and storage tests need no engine, while the ScoreHelper
 * tests feed real audio files to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Framework.Engine.Models;
using NAudio.Wave;
using ST.Common;
using ST.Common.Config;
using ST.Common.Diagnosis;
using ST.Common.ScoreX;
using ST.Common.ToolsHelper;
using ST.Common.WebApi;
using ST.Models.Api;
using ST.Models.Paper;
using ST.Models.Score;
using Xunit;

namespace PluginExamQs.Tests
{
    /// <summary>
    /// The stand-in web API server, started in-process on a free port; ST.Common points at it.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// Kept only so Dispose can close the server once every test in the class has finished.
        /// </summary>
        private readonly HttpListener _listener;

        public ServerFixture()
        {
            // A free port is looked up first, so the server does not depend on any fixed port
            // being unused on the machine.
            int port = FreePort();
            _listener = WebApiServer.Program.Start(port);
            // Set right after the server starts, in the fixture constructor, so it is in place
            // before any test in the class calls WebApiProxy.
            ServerConfigInfo.WebApiServer = "http://127.0.0.1:" + port + "/";
        }

        public static int FreePort()
        {
            // Binding to port 0 lets the OS choose an unused port; LocalEndpoint is read after
            // Start to learn its number, and Stop releases it so the server can bind it next.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    public class CommonTests : IClassFixture<ServerFixture>
    {
        static string Words(params string[] words)
        {
            // Joins already-serialized word objects into a JSON array; with no arguments it gives
            // "[]", which the history test uses.
            return "[" + string.Join(",", words) + "]";
        }

        /// <summary>A word whose letter groups each sound one phoneme.</summary>
        static string Word(string word, params (string spell, string phoneme, int score)[] parts)
        {
            // Each part yields one phonics entry (spell, overall, one-element phoneme array) and
            // one phonemes entry with the same score, so both views of the word agree;
            // ("c","k",80) gives spell c, overall 80, phoneme [k] plus phoneme k with
            // pronunciation 80.
            var phonics = new List<string>();
            var phonemes = new List<string>();
            foreach (var p in parts)
            {
                phonics.Add($"{{\"spell\":\"{p.spell}\",\"overall\":{p.score},\"phoneme\":[\"{p.phoneme}\"]}}");
                phonemes.Add($"{{\"phoneme\":\"{p.phoneme}\",\"pronunciation\":{p.score}}}");
            }
            // The word-level overall is fixed at 60 and stress is empty, so only the per-part
            // scores differ between tests.
            return $"{{\"word\":\"{word}\",\"scores\":{{\"overall\":60,\"stress\":[]}},\"phonics\":[{string.Join(",", phonics)}],\"phonemes\":[{string.Join(",", phonemes)}]}}";
        }

        static ScoreRoot Score(float overall, string words, string audio = "a.wav")
        {
            // words is passed as raw JSON text, and audio (a.wav unless given) becomes audioUrl.
            return new ScoreRoot { result = new ScoreResult { overall = overall, words = words }, audioUrl = audio };
        }

        [Fact]
        public void Zh2En_TurnsChinesePunctuationIntoEnglish()
        {
            // Each full-width punctuation mark is expected to map to one ASCII mark, with the
            // single ellipsis character becoming three dots.
            Assert.Equal("Hi,Tom!\"Yes\"?(ok):a;b...", "Hi，Tom！“Yes”？（ok）：a；b…".Zh2En());
        }

        [Fact]
        public void ToDBC_TurnsFullWidthIntoHalfWidth()
        {
            // The full-width space must become an ordinary space as well, not only the letters,
            // digits and comma.
            Assert.Equal("ABC 123,x", ConvertHelper.ToDBC("ＡＢＣ　１２３，ｘ"));
        }

        [Fact]
        public void TrimEndPunctuation_DropsOnlyTrailingPunctuation()
        {
            // The trailing period, quote and space are all stripped while the inner apostrophe
            // stays; the second line checks the extension form on a full-width mark.
            Assert.Equal("don't", ConvertHelper.TrimEndPunctuation("don't.\" "));
            Assert.Equal("world", "world！".TrimEndPunctuation());
        }

        [Fact]
        public void SelectedPaperHelper_AddsThenUpdatesTheItemsEntry()
        {
            // The list is static shared state, so it is reset here to keep entries from other
            // tests out of the Single check.
            GlobalUser.SelectExamAttendResult = new List<Exam_Attend_Result_Item>();
            var first = new SyncScoreCallbckMessage { ScoreResult = Score(80, Words(Word("cat", ("c", "k", 80))), "first.wav") };
            var second = new SyncScoreCallbckMessage { ScoreResult = Score(60, Words(Word("cat", ("c", "k", 60))), "second.wav") };

            // Both calling forms target the same item and question, so the second call has to
            // replace the first entry rather than add a new one.
            first.AddLocalDataToSelectExamAttendResult("item1", "qs1", 100);
            SelectedPaperHelper.AddLocalDataToSelectExamAttendResult(second, "item1", "qs1", 100);

            var entry = Assert.Single(GlobalUser.SelectExamAttendResult);
            Assert.Equal("qs1", entry.qs_id);
            Assert.Equal("item1", entry.item_id);
            // exam_score is expected as a fraction: overall 60 over total 100 gives 0.6.
            Assert.Equal(0.6f, entry.exam_score.GetValueOrDefault(), 3);
            Assert.Equal("second.wav", entry.user_answer);
            // score_result holds the whole ScoreRoot as JSON, and words inside it is still JSON
            // text, hence the second FromJson.
            var stored = entry.score_result.FromJson<ScoreRoot>();
            Assert.Equal(60, stored.result.overall);
            Assert.Equal(60, stored.result.words.FromJson<List<WordsItem>>()[0].phonemes[0].pronunciation);
        }

        [Fact]
        public void HmacMd5Encrypt_GivesLowerCaseHexOfHmacMd5()
        {
            // RFC 2202, test case 2
            Assert.Equal("750c783e6ab0b503eaa86e310a5db738", SecurityHelper.HmacMd5Encrypt("what do ya want for nothing?", "Jefe", Encoding.UTF8));
        }

        [Fact]
        public void SentencesDiagnosis_PicksTheWeakestPhonemeUnderItsGuidesThreshold()
        {
            // "t" scores lowest but has no guide; "æ" is under its threshold but not the weakest.
            var root = Score(50, Words(
                Word("cat", ("c", "k", 90), ("a", "æ", 50), ("t", "t", 10)),
                Word("sing", ("s", "s", 90), ("i", "ɪ", 85), ("ng", "ŋ", 20))));
            WordsItem word = null;
            Phonics phonics = null;
            PaperMispron mispron = null;

            // Diagnosis runs inside the constructor and reports through the callback before it
            // returns, which is why the captured locals can be checked right after.
            new SentencesDiagnosisWork(root, (w, p, m) => { word = w; phonics = p; mispron = m; }, 1);

            Assert.Equal("sing", word.word);
            Assert.Equal("ng", phonics.spell);
            Assert.Equal("ŋ", mispron.target_phonetic);
            Assert.False(string.IsNullOrEmpty(mispron.original_phonetic));
            Assert.False(string.IsNullOrEmpty(mispron.guide_text));
            Assert.False(string.IsNullOrEmpty(mispron.guide_audio));
            // The expected 2 matches ng's position among sing's three phonics entries (s=0, i=1,
            // ng=2).
            Assert.Equal(2, mispron.CurrentMispron.offset);
            Assert.Equal(2, mispron.PredOffset);
        }

        [Fact]
        public void PhonemeDiagnosis_FindsNothingInAGoodScore()
        {
            // Every phoneme scores between 90 and 96, so there is nothing weak to diagnose.
            var root = Score(95, Words(Word("think", ("th", "θ", 95), ("i", "ɪ", 92), ("n", "n", 90), ("k", "k", 96))));
            bool called = false;
            // The locals start non-null, so the asserts prove the callback ran and passed null for
            // both, rather than never being called.
            PaperMispron mispron = new PaperMispron();
            List<WordsItem> words = new List<WordsItem>();

            new PhonemeDiagnosisWork(root, (m, w) => { called = true; mispron = m; words = w; });

            Assert.True(called);
            Assert.Null(mispron);
            Assert.Null(words);
        }

        static ScoreRoot ScoreFile(string path, string refText)
        {
            // Turns the callback-based StartScore into a blocking call: the callback completes the
            // TaskCompletionSource, and the test fails if no answer arrives within 30 seconds.
            var done = new TaskCompletionSource<ScoreRoot>();
            var p = new EngineStartUpSingleParameter { Precision = 1, Scale = 100, RefText = refText };
            ScoreHelper.Instance.StartScore(p, path, done.SetResult);
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(30)));
            return done.Task.Result;
        }

        [Fact]
        public void ScoreHelper_TurnsTheEngineAnswerIntoAScoreRoot()
        {
            // A unique temp name keeps parallel runs from sharing a file, and finally deletes it
            // whatever the outcome.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            var format = new WaveFormat(16000, 16, 1);
            using (var writer = new WaveFileWriter(path, format))
            {
                // 0.3 s silence, 1 s of a 220 Hz tone, 0.3 s silence
                for (int i = 0; i < 16000 * 16 / 10; i++)
                {
                    // The loop writes 16000*16/10 = 25600 samples, 1.6 s at 16 kHz; samples 4800
                    // to 20799 (0.3 s to 1.3 s) carry the tone and the rest are zero.
                    bool voiced = i >= 4800 && i < 4800 + 16000;
                    // An amplitude of 0.5 keeps each float sample well inside -1..1 when the
                    // writer stores it as 16-bit.
                    writer.WriteSample(voiced ? 0.5f * (float)Math.Sin(2 * Math.PI * 220 * i / 16000) : 0f);
                }
            }
            try
            {
                var root = ScoreFile(path, "Good morning.");

                Assert.NotNull(root.result);
                // audioUrl is expected to be the local path that was scored.
                Assert.Equal(path, root.audioUrl);
                Assert.InRange(root.result.overall, 1, 100);
                var words = root.result.words.FromJson<List<WordsItem>>();
                // Words are expected without the trailing period of the reference text.
                Assert.Equal(new[] { "Good", "morning" }, words.ConvertAll(w => w.word));
                Assert.NotEmpty(words[1].phonemes);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ScoreHelper_GivesNoResultForAFileItCannotScore()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            // Plain text cannot be read as WAVE, yet the callback must still fire, with a
            // ScoreRoot whose result is null.
            File.WriteAllText(path, "not a wave file");
            try
            {
                var root = ScoreFile(path, "Good morning.");

                Assert.NotNull(root);
                Assert.Null(root.result);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void WebApiProxy_HistoryReturnsBestAndLastOfTheCommittedAttempts()
        {
            string attend = Guid.NewGuid().ToString();
            // Three commits under a fresh attend id: best is the highest (85, the middle one) and
            // last is the final one (70), so the two cannot be confused.
            foreach (int score in new[] { 60, 85, 70 })
            {
                var commit = new { exam_attend_id = attend, item_id = "i1", token = "t", exam_score = score, user_answer = score + ".wav", score_result = Score(score, "[]").ToJson() };
                Assert.Equal(0, WebApiProxy.GetHtmlRespInfo(commit, ApiType.CommitScoreHistory).retCode);
            }

            RespCode resp = WebApiProxy.GetHtmlRespInfo(new HistoryItemModel { exam_attend_id = attend, item_id = "i1", token = "t" }, ApiType.HistoryItems, null, "test");

            Assert.Equal(0, resp.retCode);
            // retData comes back as an untyped object, so it is serialized again and parsed into
            // the typed history.
            var history = resp.retData.ToJson().FromJson<SyncScoreHistoryItem>();
            Assert.Equal(85, history.best.exam_score);
            Assert.Equal("85.wav", history.best.user_answer);
            Assert.Equal(70, history.last.exam_score);
            Assert.Equal(70, history.last.score_result.FromJson<ScoreRoot>().result.overall);
        }

        [Fact]
        public void WebApiProxy_TranslationAnswersTheDictionaryEntry()
        {
            RespCode resp = WebApiProxy.GetHtmlRespInfo(new AccessTranslateApiModel { w = "apple", token = "t" }, ApiType.ApiGetWWord, actionName: "GetTranslate");

            Assert.Equal(0, resp.retCode);
            var data = JsonHelper.JsonDeserialize<Retdata>(resp.retData.ToString());
            Assert.Equal("ˈæpl", data.symbols[0].ph_en);
            // The mp3 link is expected as an absolute URL built on WebApiProxy.DomainName.
            Assert.Equal(WebApiProxy.DomainName + "files/words/apple.mp3", data.symbols[0].ph_en_mp3);
        }

        [Fact]
        public void WebApiProxy_StringAnswerComesBackUnquoted()
        {
            RespCode resp = WebApiProxy.GetHtmlRespInfo(new { w = "apple" }, ApiType.翻译, string.Empty, WebApiProxy.ClientSource.客户端来源);

            Assert.Equal(0, resp.retCode);
            // A plain string answer must arrive without JSON quotes so it equals the bare URL.
            Assert.Equal(WebApiProxy.DomainName + "files/words/apple.mp3", resp.retData);
        }

        [Fact]
        public void WebApiProxy_PassesOnTheServersErrorAnswer()
        {
            // No token is sent, so the server's 401 and its message should come back as retCode
            // and retData rather than as an exception.
            RespCode resp = WebApiProxy.GetHtmlRespInfo(new HistoryItemModel { exam_attend_id = "a", item_id = "i" }, ApiType.ItemHistory);

            Assert.Equal(401, resp.retCode);
            Assert.Equal("token required", resp.retData);
        }
    }
}
