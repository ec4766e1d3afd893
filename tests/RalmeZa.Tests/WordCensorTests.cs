/*
 * Checks that listed words are masked with one asterisk per letter, whatever their case.
 */
namespace RalmeZa.Tests
{
    using System.Collections.Generic;
    using RalmeZa.Web.Extensions;
    using Xunit;

    public class WordCensorTests
    {
        [Fact]
        public void MasksWholeWordsInAnyCaseKeepingLength()
        {
            var badWords = new BadWord { BadWords = new List<string> { "damn", "crap" } };
            // Damnation and Crapper stay, since only whole words match.
            Assert.Equal("****, **** it! damnation, Crapper", new WordCensor().CensorWord("Damn, DAMN it! damnation, Crapper", badWords));
        }
    }
}
