using System.Collections.Generic;
using Plugin.Exam.Qs.UtilityModels;
using Xunit;

namespace PluginExamQs.Tests
{
    public class CharacterModelTests
    {
        static (CharacterModel first, CharacterModel second) Chain()
        {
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

            second.BackUp();

            Assert.Equal(string.Empty, first.Character);
            Assert.True(first.Focused);
            Assert.False(second.Focused);
        }

        [Fact]
        public void IsCorrect_ComparesWithTheCorrectLetterExactly()
        {
            var (first, _) = Chain();
            first.Character = "A";
            Assert.False(first.IsCorrect);
            first.Character = "a";
            Assert.True(first.IsCorrect);
        }
    }
}
