namespace ManagedSetupUI
{
    /// <summary>
    /// A display name paired with its three-letter code.
    /// </summary>
    public class Language
    {
        /// <summary>
        /// language name to be displayed
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// three letter abbreviation for language
        /// </summary>
        public string TLA { get; set; }

        /// <summary>
        /// Lets list controls show the translated name without a display template.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
