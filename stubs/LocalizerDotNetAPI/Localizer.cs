//-----------------------------------------------------------------------------//
// Stand-in for the maker's LocalizerDotNetAPI library, which no registry serves.
// It offers only the members the setup UI calls, and hands the message lookup on
// to NGettext: the catalog <dir>/<culture name>/LC_MESSAGES/<domain>.mo of the
// culture chosen by SetLocaleFromThreeLetterAbbrev. Where no catalog or entry
// exists, the message comes back as given.
//-----------------------------------------------------------------------------//

using System;
using System.Globalization;
using NGettext;

namespace LocalizerDotNetAPI
{
    public static class Localizer
    {
        private static readonly object m_lock = new object();
        private static string m_messageDomain;
        private static string m_messageDomainDirectory;
        private static CultureInfo m_culture;
        private static ICatalog m_catalog;

        /// <summary>
        /// Returns the translation of message in the default message domain, or message itself.
        /// </summary>
        public static string Localize(string message)
        {
            ICatalog catalog = m_catalog;
            return (catalog == null) ? message : catalog.GetString(message);
        }

        /// <summary>
        /// Returns the translation of message under the given context, or message itself.
        /// </summary>
        public static string Localize(string context, string message)
        {
            ICatalog catalog = m_catalog;
            return (catalog == null) ? message : catalog.GetParticularString(context, message);
        }

        /// <summary>
        /// These two tell the native library where its DLLs are found. The stand-in has no native
        /// DLL to load, and reads its catalogs from the message domain's folder.
        /// </summary>
        public static void SetLoadWithLocalizerDLLDirectorySearchPath(bool loadWithLocalizerDLLDirectorySearchPath)
        {
        }

        public static void SetLocalizerDLLDirectory(string directory)
        {
        }

        public static void SetDefaultMessageDomain(string domain, string directory)
        {
            lock (m_lock)
            {
                m_messageDomain = domain;
                m_messageDomainDirectory = directory;
                LoadCatalog();
            }
        }

        /// <summary>
        /// Chooses the culture whose ThreeLetterWindowsLanguageName is the abbreviation, such as
        /// "deu" for German. An unknown abbreviation leaves the messages untranslated.
        /// </summary>
        public static void SetLocaleFromThreeLetterAbbrev(string abbreviation)
        {
            lock (m_lock)
            {
                m_culture = Array.Find(CultureInfo.GetCultures(CultureTypes.SpecificCultures), (CultureInfo culture) =>
                {
                    return string.Compare(culture.ThreeLetterWindowsLanguageName, abbreviation, /*ignoreCase*/true) == 0;
                });
                LoadCatalog();
            }
        }

        private static void LoadCatalog()
        {
            if (m_culture == null || string.IsNullOrEmpty(m_messageDomain) || string.IsNullOrEmpty(m_messageDomainDirectory))
            {
                m_catalog = null;
                return;
            }

            m_catalog = new Catalog(m_messageDomain, m_messageDomainDirectory, m_culture);
        }
    }
}
