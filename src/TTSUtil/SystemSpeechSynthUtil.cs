using System;
using System.Collections.Generic;
using System.Globalization;
using System.Speech.Synthesis;

namespace TTSUtil
{
    public class SystemSpeechSynthUtil
    {
        /// <summary>
        /// sets the voice for TTS based upon culture
        /// </summary>
        /// <param name="speechSynthesizer">Speech Synthesizer</param>
        /// <param name="culture">culture to use</param>
        /// <returns>returns true if succeeds. return false if fails</returns>
        public static bool SetVoice(SpeechSynthesizer speechSynthesizer, CultureInfo culture)
        {
            //validate parameters
            if (null == speechSynthesizer)
            {
                throw new ArgumentException("speechSynthesizer");
            }

            if (null == culture)
            {
                throw new ArgumentNullException("culture");
            }

            // A voice whose culture only shares the requested parent already counts as a match, so
            // a regional voice is kept instead of being swapped for an exact one.
            if (speechSynthesizer.Voice.Culture.Parent.Equals(culture.Parent))
            {
                return true; //current voice is in the requested Culture
            }

            // Search order: exact culture, then the neutral parent culture, then any culture with
            // the same parent; the first tier with any voice wins.
            List<InstalledVoice> allVoices = new List<InstalledVoice>(speechSynthesizer.GetInstalledVoices());

            //voices are Culture-specific, so try to find an exact match first
            List<InstalledVoice> matchingVoices = allVoices.FindAll(
                delegate(InstalledVoice x)
                {
                    return x.VoiceInfo.Culture.Equals(culture);
                }
            );

            if (matchingVoices.Count == 0)
            {
                //try to find a neutral language-specific voice that is the parent culture (e.g. Belgian Dutch vs Dutch)
                matchingVoices = allVoices.FindAll(
                    delegate(InstalledVoice x)
                    {
                        return x.VoiceInfo.Culture.Equals(culture.Parent) &&
                            x.VoiceInfo.Culture.IsNeutralCulture;
                    }
                );
            }

            if (matchingVoices.Count == 0)
            {
                //any voice in same parent Culture
                matchingVoices = allVoices.FindAll(
                    delegate(InstalledVoice x)
                    {
                        return x.VoiceInfo.Culture.Parent.Equals(culture.Parent);
                    }
                );
            }

            // False leaves the current voice unchanged.
            if (matchingVoices.Count == 0)
            {
                /* No matching voice installed */
                return false;
            }

            // Within the chosen tier, prefer the current voice's gender and age, then its gender
            // alone, then the first voice in installed order, so the sound changes as little as
            // possible.
            InstalledVoice voice = matchingVoices.Find(delegate(InstalledVoice x)
            {
                return x.VoiceInfo.Gender.Equals(speechSynthesizer.Voice.Gender) &&
                    x.VoiceInfo.Age.Equals(speechSynthesizer.Voice.Age);
            });

            if (voice == null)
            {
                voice = matchingVoices.Find(delegate(InstalledVoice x)
                {
                    return x.VoiceInfo.Gender.Equals(speechSynthesizer.Voice.Gender);
                });
            }

            if (voice == null)
            {
                voice = matchingVoices[0];
            }

            /* Set the voice to the "closest" matching option */
            speechSynthesizer.SelectVoice(voice.VoiceInfo.Name);

            return true;
        }


    }
}
