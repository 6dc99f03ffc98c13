/*
 * Checks that JSON from the scoring engine and the paper service deserializes into the ST.Models
 * types. ScoreJson covers a full scoring result whose words array the model keeps as JSON text,
 * which AssertWords parses separately. The same checks run again after the root is nested as
 * score_result text inside a SyncScoreDetailItem, as stored history does. The realtime feedback
 * and paper tests cover partial results and loosely typed fields, such as numbers sent as strings.
 */
using System.Collections.Generic;
using System.Linq;
using ST.Common.ToolsHelper;
using ST.Models.Api;
using ST.Models.Paper;
using ST.Models.Score;
using Xunit;

namespace PluginExamQs.Tests
{
    public class ModelsTests
    {
        /// <summary>
        /// In this JSON, words is an array, yet root.result.words is passed to AssertWords as a
        /// string, so the model must keep that array as raw JSON text.
        /// </summary>
        const string ScoreJson = @"{""result"":{""overall"":86.5,""OverallActual"":86.5,""fluency"":90,""pronunciation"":85.5,""integrity"":100,""speed"":120,
            ""words"":[{""word"":""cat"",""scores"":{""overall"":86.5,""pronunciation"":85,""stress"":[{""ref_stress"":1,""phoneme_offset"":0}]},
                ""phonics"":[{""spell"":""c"",""overall"":70,""phoneme"":[""k""]},{""spell"":""at"",""overall"":95,""phoneme"":[""æ"",""t""]}],
                ""phonemes"":[{""phoneme"":""k"",""pronunciation"":70},{""phoneme"":""æ"",""pronunciation"":95}]}],
            ""sentences"":[{""details"":[{""word"":""cat"",""overall"":86.5}]}]},""audioUrl"":""a.wav""}";

        /// <summary>
        /// Shared by the first parse and the history round trip, so both must give the same stress
        /// entry, the second phonics entry with its two phonemes, and the first phoneme score.
        /// </summary>
        static void AssertWords(string wordsJson)
        {
            var words = JsonHelper.FromJson<List<WordsItem>>(wordsJson);
            Assert.Equal("cat", words[0].word);
            Assert.Equal(86.5f, words[0].scores.overall);
            Assert.Equal(1, words[0].scores.stress[0].ref_stress);
            Assert.Equal("at", words[0].phonics[1].spell);
            Assert.Equal(95, words[0].phonics[1].overall);
            Assert.Equal("t", words[0].phonics[1].phoneme[1]);
            Assert.Equal(70, words[0].phonemes[0].pronunciation);
        }

        [Fact]
        public void ScoreRoot_ParsesScreenValues_AndKeepsWordsWhenStoredAsHistory()
        {
            var root = JsonHelper.FromJson<ScoreRoot>(ScoreJson);
            Assert.Equal(86.5f, root.result.overall);
            Assert.Equal(85.5, root.result.pronunciation);
            Assert.Equal("a.wav", root.audioUrl);
            AssertWords(root.result.words);
            // sentences is serialized again and parsed as a list, so its stored form only has to
            // round-trip to this shape.
            var sentences = JsonHelper.FromJson<List<SentencesItem>>(JsonHelper.ToJson(root.result.sentences));
            Assert.Equal("cat", sentences[0].details[0].word);
            Assert.Equal(86.5f, sentences[0].details[0].overall);

            // stored history: the ScoreRoot is written as score_result and read back later
            var stored = JsonHelper.ToJson(new SyncScoreDetailItem { exam_score = 87, score_result = JsonHelper.ToJson(root) });
            // Two parses are needed: first the detail item, then its score_result string into a
            // ScoreRoot.
            var again = JsonHelper.FromJson<ScoreRoot>(JsonHelper.FromJson<SyncScoreDetailItem>(stored).score_result);
            Assert.Equal(86.5f, again.result.overall);
            AssertWords(again.result.words);
        }

        [Fact]
        public void RealtimeFeedbackResult_ParsesWordsAndSentenceDetails()
        {
            const string json = @"{""recordId"":""r1"",""eof"":0,""result"":{""overall"":70,""pronunciation"":65,
                ""words"":[{""word"":""good"",""scores"":{""overall"":80,""pronunciation"":75}}],
                ""sentences"":[{""details"":[{""word"":""good"",""overall"":80,""skipped"":0},{""word"":""morning"",""overall"":0,""skipped"":1}]}]}}";
            // Here words is a real array of objects, unlike in ScoreRoot, so result.words is
            // indexed directly.
            var feedback = JsonHelper.FromJson<RealtimeFeedbackResult>(json);
            Assert.Equal(0, feedback.eof);
            Assert.Equal(75, feedback.result.words[0].scores.pronunciation);
            Assert.Equal("morning", feedback.result.sentences[0].details[1].word);
            // The unread second word is marked skipped=1 and scores 0.
            Assert.Equal(1, feedback.result.sentences[0].details[1].skipped);
            Assert.Equal(80f, feedback.result.sentences[0].details[0].overall);
        }

        [Fact]
        public void PaperInfo_ParsesDetailInfoItemsAnswers()
        {
            // info_sort arrives as the string "10" in one entry and the number 9 in the other, and
            // qs_type as a number or a string; all must parse.
            const string json = @"{""paper_detail"":[{""qs_id"":""q1"",""qs_title"":""Read"",""qs_type"":3,""info"":[
                {""info_id"":""i2"",""info_sort"":""10"",""qs_type"":3,""items"":[]},
                {""info_id"":""i1"",""info_sort"":9,""qs_type"":""3"",""info_repet_times"":2,""items"":[{""item_id"":""t1"",""item_no"":1,""item_score"":2.5,""item_answer_second"":8,
                    ""item_keyword"":""{\""yb\"":\""kæt\"",\""desc\"":\""猫\""}"",""answers"":[{""answer_content"":""cat""}]}]}]}]}";
            var paper = JsonHelper.FromJson<PaperInfo>(json);
            var detail = paper.paper_detail[0];
            // A numeric qs_type of 3 is expected to read back as the string "3".
            Assert.Equal("3", detail.qs_type);
            // Sorting must put 9 before 10, so info_sort has to compare as a number; compared as
            // text, "10" would come before "9".
            var info = detail.info.OrderBy(o => o.info_sort).ToList();
            Assert.Equal("i1", info[0].info_id);
            Assert.Equal("3", info[0].qs_type.ToString());
            var item = info[0].items[0];
            Assert.Equal("t1", item.item_id);
            Assert.Equal(2.5f, item.item_score);
            Assert.Equal(8, item.item_answer_second);
            Assert.Equal("cat", item.answers[0].answer_content);
            // item_keyword is JSON text of its own and is parsed separately into KeyWordEx.
            Assert.Equal("kæt", JsonHelper.FromJson<KeyWordEx>(item.item_keyword).yb);
        }
    }
}
