/*
 * Covers letter-by-letter input slots and the scoring of a sub choice question in Plugin.Exam.Qs.
 * CharacterModel slots are linked both ways through LastModel and NextModel, and BackUp moves
 * letters and focus along that chain. SubTextChoice1ViewModel reports each answer by sending an
 * ExamScoreNavigateMessage through the default Messenger under the token ExamScoreNavigate, which
 * the test captures by registering its own recipient.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight.Messaging;
using Plugin.Exam.Qs.UtilityModels;
using Plugin.Exam.Qs.ViewModel.SubItem;
using ST.Common;
using ST.Models.Paper;
using Xunit;

namespace PluginExamQs.Tests
{
    public class CharacterModelTests
    {
        static (CharacterModel first, CharacterModel second) Chain()
        {
            // The slots are linked both ways, so BackUp on the second slot can reach the first
            // through LastModel.
            var first = new CharacterModel { Index = 0, CorrectCharacter = "a" };
            var second = new CharacterModel { Index = 1, CorrectCharacter = "t", LastModel = first };
            first.NextModel = second;
            return (first, second);
        }

        [Fact]
        public void Character_TellsTheViewItChanged()
        {
            var slot = new CharacterModel();
            var raised = new List<string>();
            slot.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            slot.Character = "a";

            Assert.Contains("Character", raised);
        }

        [Fact]
        public void BackUp_ClearsItsOwnLetterFirst()
        {
            var (first, second) = Chain();
            first.Character = "a";
            second.Character = "t";
            second.Focused = true;

            // With a letter present, BackUp only clears that letter and focus stays put.
            second.BackUp();

            Assert.Equal(string.Empty, second.Character);
            Assert.Equal("a", first.Character);
            Assert.True(second.Focused);
        }

        [Fact]
        public void BackUp_OnAnEmptySlotClearsThePreviousAndMovesFocusThere()
        {
            var (first, second) = Chain();
            first.Character = "a";
            second.Focused = true;

            // On an empty slot, BackUp clears the previous slot's letter and hands focus back to
            // it.
            second.BackUp();

            Assert.Equal(string.Empty, first.Character);
            Assert.True(first.Focused);
            Assert.False(second.Focused);
        }

        [Fact]
        public void IsCorrect_ComparesWithTheCorrectLetterExactly()
        {
            var (first, _) = Chain();
            // The comparison is case sensitive: "A" does not match "a".
            first.Character = "A";
            Assert.False(first.IsCorrect);
            first.Character = "a";
            Assert.True(first.IsCorrect);
        }
    }

    public class SubTextChoiceTests
    {
        [Fact]
        public void UpdateSubChoiceAnswer_GivesTheItemScoreOnlyForTheRightChoice()
        {
            // B, the first listed answer, is expected to score and A, listed second, to score
            // nothing.
            var item = new Paper_ItemsItem
            {
                item_id = "t1", item_no = 1, item_score = 2,
                answers = new List<Paper_AnswersItem> { new Paper_AnswersItem { answer_content = "B. At school." }, new Paper_AnswersItem { answer_content = "A. At home." } }
            };
            var sent = new List<ExamScoreNavigateMessage>();
            var recipient = new object();
            // Only messages sent with the ExamScoreNavigate token reach this handler;
            // unregistering in finally keeps the static Messenger from holding the recipient for
            // later tests.
            Messenger.Default.Register<ExamScoreNavigateMessage>(recipient, "ExamScoreNavigate", sent.Add);
            try
            {
                var vm = new SubTextChoice1ViewModel(item, 0, 1);
                vm.SelectedChoice = "A. At home.";
                vm.UpdateSubChoiceAnswer("q1", "1");
                vm.SelectedChoice = "B. At school.";
                vm.UpdateSubChoiceAnswer("q1", "1");
            }
            finally
            {
                Messenger.Default.Unregister(recipient);
            }

            Assert.Equal(2, sent.Count);
            // A wrong choice still sends a message, with score 0 and the chosen text as
            // user_answer, while the right one gets the full item_score of 2.
            Assert.Equal(0f, sent[0].SubmitModel.exam_score);
            Assert.Equal("A. At home.", sent[0].SubmitModel.user_answer);
            Assert.Equal(2f, sent[1].SubmitModel.exam_score);
            Assert.Equal("t1", sent[1].SubmitModel.item_id);
        }
    }
}
