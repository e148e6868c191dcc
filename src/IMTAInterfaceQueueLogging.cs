using System.Diagnostics.CodeAnalysis;

namespace ManagedSetupUI
{
    /// <summary>
    /// An interface for logging CallQueueObject function calls
    /// in the MTA apartment.
    /// </summary>
    public interface IMTAInterfaceQueueLogging
    {
        #region Methods

        /// <summary>
        /// Logs a message with error severity on the MTA apartment.
        /// </summary>
        /// <param name="message">Message to log.</param>
        [SuppressMessage(
            "StyleCop.CSharp.DocumentationRules",
            "SA1650:ElementDocumentationMustBeSpelledCorrectly",
            Justification = "Reviewed. Spelling is correct.")]
        void LogError(string message);

        /// <summary>
        /// Logs an HRESULT on the MTA apartment.
        /// </summary>
        /// <param name="hr">HRESULT to log.</param>
        void LogHR(int hr);

        /// <summary>
        /// Logs an HRESULT and message on the MTA apartment.
        /// </summary>
        /// <param name="hr">HRESULT to log.</param>
        /// <param name="message">Message to log.</param>
        void LogHRMessage(int hr, string message);

        /// <summary>
        /// Logs a message with info severity on the MTA apartment.
        /// </summary>
        /// <param name="message">Message to log.</param>
        [SuppressMessage(
            "StyleCop.CSharp.DocumentationRules",
            "SA1650:ElementDocumentationMustBeSpelledCorrectly",
            Justification = "Reviewed. Spelling is correct.")]
        void LogInfo(string message);

        #endregion
    }
}
