using System;
using System.IO;
using System.Linq;
using IniParser;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Internationalization;
using Xunit;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Tests
{
    public class LanguageFileTests
    {
        /// <summary>
        /// Translation applies only the keys a file has and ignores unknown ones, so each shipped
        /// language must name real texts and all the same ones, or a switch back leaves texts
        /// of the other language.
        /// </summary>
        [Fact]
        public void ShippedLanguages_SetTheSameTranslationTexts()
        {
            var texts = typeof(Translation).GetProperties().Where(p => p.PropertyType == typeof(string)).Select(p => p.Name).ToList();
            var files = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages"), "*.lang");
            var keys = files.Select(f => new FileIniDataParser().ReadFile(f)["Strings"].Select(k => k.KeyName).OrderBy(k => k).ToList()).ToList();

            Assert.Equal(new[] { "de.lang", "en.lang" }, files.Select(Path.GetFileName).OrderBy(f => f));
            Assert.All(keys, k => Assert.Empty(k.Except(texts)));
            Assert.Equal(keys[0], keys[1]);
        }

        /// <summary>
        /// The defaults are the only fallback for a text that the chosen language file leaves out.
        /// </summary>
        [Fact]
        public void Defaults_GiveEveryTextAValue()
        {
            var texts = typeof(Translation).GetProperties().Where(p => p.PropertyType == typeof(string));

            Assert.All(texts, p => Assert.False(string.IsNullOrEmpty((string)p.GetValue(Translation.Strings)), p.Name));
        }
    }
}
