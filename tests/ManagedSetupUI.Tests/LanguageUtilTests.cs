/*
 * Checks how LanguageUtil resolves three-letter language codes: one code at a time, or a
 * comma-separated list.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace ManagedSetupUI.Tests
{
    public class LanguageUtilTests
    {
        [Fact]
        public void CodesMatchInAnyCaseAndGiveTheLanguageName()
        {
            var languageUtil = new LanguageUtil();
            Language language;

            Assert.True(languageUtil.GetLanguage("DEU", out language));
            Assert.Equal("deu", language.TLA);
            Assert.Equal("German", language.DisplayName);
            // Codes match regardless of case but are not trimmed, so a leading space fails, and a
            // failed lookup gives a null language.
            Assert.False(languageUtil.GetLanguage(" deu", out language));
            Assert.False(languageUtil.GetLanguage("", out language));
            Assert.Null(language);
        }

        [Fact]
        public void GetLanguagesKeepsTheGivenOrderAndStopsAtTheFirstUnknownCode()
        {
            var languageUtil = new LanguageUtil();
            List<Language> languages;

            Assert.True(languageUtil.GetLanguages("fra,ENU,deu", out languages));
            Assert.Equal(new[] { "fra", "enu", "deu" }, languages.Select(language => language.TLA));

            // The lookup stops at "xxx", so only "esn" is returned and "deu" is never reached.
            Assert.False(languageUtil.GetLanguages("esn,xxx,deu", out languages));
            Assert.Equal(new[] { "esn" }, languages.Select(language => language.TLA));

            // The space before "deu" is not trimmed, so the list fails. An empty string fails with
            // an empty list rather than null.
            Assert.False(languageUtil.GetLanguages("enu, deu", out languages));
            Assert.False(languageUtil.GetLanguages("", out languages));
            Assert.Empty(languages);
        }
    }
}
