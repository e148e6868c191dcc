using System.IO;

namespace ManagedSetupSupport
{
    public static class ManagedAppInfo
    {
        /// <summary>
        /// The folder that holds the UI's assembly; the banner, the progress tick and the
        /// self-voicing clips sit there.
        /// </summary>
        public static string SourceDirectoryPath
        {
            get { return Path.GetDirectoryName(typeof(ManagedAppInfo).Assembly.Location); }
        }
    }
}
