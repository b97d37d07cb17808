using System.Globalization;

namespace GarteTo.Framework.Localization
{
    /// <summary>
    /// The language of the texts that the server hands to its users.
    /// </summary>
    /// <remarks>
    /// No string tables ship with the server, so every text is its default (English) text.
    /// </remarks>
    public class Language
    {
        private static readonly Language _currentLanguage = new Language(CultureInfo.CurrentUICulture);

        public Language(CultureInfo culture)
        {
            Culture = culture;
        }

        /// <summary>
        /// The language of the current user interface culture.
        /// </summary>
        public static Language CurrentLanguage
        {
            get { return _currentLanguage; }
        }

        public CultureInfo Culture { get; private set; }

        /// <summary>
        /// Returns the text of <paramref name="key"/> in <paramref name="section"/>, or <paramref name="defaultText"/>.
        /// </summary>
        public string GetString(string section, string key, string defaultText)
        {
            return defaultText;
        }
    }
}
