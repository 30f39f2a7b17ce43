using System;
using System.Globalization;
using System.IO;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Setup;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Internationalization
{
    /// <summary>
    /// A language the patcher offers, made from the LanguageCode of a language file.
    /// </summary>
    [Serializable]
    public class Language
    {
        private readonly string code;

        public Language(string code)
        {
            this.code = code;
        }

        public CultureInfo Culture
        {
            get { return new CultureInfo(this.code); }
        }

        public string Title
        {
            get { return this.Culture.NativeName; }
        }

        public string TwoLetterIsoCode
        {
            get { return this.Culture.TwoLetterISOLanguageName; }
        }

        /// <summary>
        /// The language file in the session's language folder, e.g. Languages\de.lang.
        /// </summary>
        public string File
        {
            get { return Path.Combine(Session.Current.LanguageFolder, this.code + ".lang"); }
        }
    }
}
