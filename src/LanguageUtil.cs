/*
 * Maps three-letter language codes to Language objects whose display names come from
 * Localizer.Localize. The table is built per instance, and lookups ignore case through an ordinal
 * comparer. GetLanguage resolves a single code. GetLanguages resolves a comma-separated list and
 * succeeds only if every code in it is known.
 */
using System;
using System.Collections.Generic;
using LocalizerDotNetAPI;

namespace ManagedSetupUI
{
    /// <summary>
    /// This class maps three letter language codes to languages with localized display names
    /// </summary>
    public class LanguageUtil
    {
        /// <summary>
        /// This is an instance field initializer, so Localize runs once for each entry whenever a
        /// LanguageUtil is constructed, and the display names keep the values they had at that
        /// moment. The OrdinalIgnoreCase comparer lets "ENU" or "Enu" find the "enu" entry. The
        /// collection initializer calls Add, so a repeated key would throw ArgumentException during
        /// construction.
        /// </summary>
        Dictionary<string, Language> m_allLanguages = new Dictionary<string, Language>(StringComparer.OrdinalIgnoreCase)
        {
            { "ara", new Language(){TLA="ara", DisplayName = Localizer.Localize("Arabic Saudi Arabia")}},
            { "arb", new Language(){TLA="arb", DisplayName = Localizer.Localize("Arabic")}},
            { "cht", new Language(){TLA="cht", DisplayName = Localizer.Localize("Traditional Chinese")}},
            { "csy", new Language(){TLA="csy", DisplayName = Localizer.Localize("Czech")}},
            { "dan", new Language(){TLA="dan", DisplayName = Localizer.Localize("Danish")}},
            { "deu", new Language(){TLA="deu", DisplayName = Localizer.Localize("German")}},
            { "eng", new Language(){TLA="eng", DisplayName = Localizer.Localize("English United Kingdom")}},
            { "enu", new Language(){TLA="enu", DisplayName = Localizer.Localize("English")}},
            { "esn", new Language(){TLA="esn", DisplayName = Localizer.Localize("Spanish")}},
            { "fin", new Language(){TLA="fin", DisplayName = Localizer.Localize("Finnish")}},
            { "fra", new Language(){TLA="fra", DisplayName = Localizer.Localize("French")}},
            { "frc", new Language(){TLA="frc", DisplayName = Localizer.Localize("French Canadian")}},
            { "heb", new Language(){TLA="heb", DisplayName = Localizer.Localize("Hebrew")}},
            { "hun", new Language(){TLA="hun", DisplayName = Localizer.Localize("Hungarian")}},
            { "ita", new Language(){TLA="ita", DisplayName = Localizer.Localize("Italian")}},
            { "jpn", new Language(){TLA="jpn", DisplayName = Localizer.Localize("Japanese")}},
            { "kor", new Language(){TLA="kor", DisplayName = Localizer.Localize("Korean")}},
            { "nor", new Language(){TLA="nor", DisplayName = Localizer.Localize("Norwegian")}},
            { "nlb", new Language(){TLA="nlb", DisplayName = Localizer.Localize("Belgian Dutch")}},
            { "nld", new Language(){TLA="nld", DisplayName = Localizer.Localize("Dutch")}},
            { "plk", new Language(){TLA="plk", DisplayName = Localizer.Localize("Polish")}},
            { "ptb", new Language(){TLA="ptb", DisplayName = Localizer.Localize("Brazilian Portuguese")}},
            { "rom", new Language(){TLA="rom", DisplayName = Localizer.Localize("Romanian")}},
            { "rus", new Language(){TLA="rus", DisplayName = Localizer.Localize("Russian")}},
            { "sky", new Language(){TLA="sky", DisplayName = Localizer.Localize("Slovak")}},
            { "sve", new Language(){TLA="sve", DisplayName = Localizer.Localize("Swedish")}},
            { "trk", new Language(){TLA="trk", DisplayName = Localizer.Localize("Turkish")}},
            { "isl", new Language() { TLA="isl", DisplayName = Localizer.Localize("Icelandic")} },
            { "kkz", new Language() { TLA="kkz", DisplayName = Localizer.Localize("Kazakh")} },
            { "lvi", new Language() { TLA="lvi", DisplayName = Localizer.Localize("Latvian")} },
            { "mki", new Language() { TLA="mki", DisplayName = Localizer.Localize("Macedonian")} },
            { "sqi", new Language() { TLA="sqi", DisplayName = Localizer.Localize("Albanian")} },
            { "ukr", new Language() { TLA="ukr", DisplayName = Localizer.Localize("Ukrainian")} },
            { "eti", new Language() { TLA="eti", DisplayName = Localizer.Localize("Estonian")} },

        };

        /// <summary>
        /// returns the language for a three letter language code
        /// </summary>
        /// <param name="languagecode">three letter language code</param>
        /// <param name="language">returns the matching language</param>
        /// <returns>true if the language code is known</returns>
        public bool GetLanguage(string languagecode, out Language language)
        {
            // An unknown code returns false and sets language to null. A null code throws
            // ArgumentNullException from the dictionary.
            return m_allLanguages.TryGetValue(languagecode, out language);
        }


        /// <summary>
        /// Splits only on commas and does not trim the pieces. So "enu,deu" succeeds, but "enu,
        /// deu" fails on " deu". An empty string yields one empty piece, which matches no key, so
        /// the result is false.
        /// </summary>
        public bool GetLanguages(string languagecodes, out List<Language> languages)
        {
            languages = new List<Language>();
            foreach (string code in languagecodes.Split(new char[] { ',' }))
            {
                Language language;
                if (!m_allLanguages.TryGetValue(code, out language))
                {
                    // Stops at the first unknown code. The out list still holds the languages
                    // matched before it, so "enu,xyz,deu" returns false with a list containing
                    // only English; callers should ignore the list when the result is false.
                    return false;
                }

                // Input order is kept and repeats are not removed. For example, "enu,enu" adds the
                // same Language instance twice.
                languages.Add(language);
            }

            return true;
        }
    }

}
