/*
 * Declares the seventeen localized texts as abstract read-only string properties. Each concrete
 * language class must supply all of them, and LanguageControll can hand any of those classes to
 * callers as this base type.
 */
namespace MGPatcherClient.ClientLanguages
{
    public abstract class LanguageBase
    {
        /// <summary>
        /// The properties have getters only, so a language's texts cannot be replaced through this
        /// type once an instance exists.
        /// </summary>
        public abstract string Version { get; }

        public abstract string CheckVersion { get; }

        public abstract string DownloadingFile { get; }

        public abstract string Open { get; }

        public abstract string Removing { get; }

        public abstract string Add { get; }

        public abstract string Modifing { get; }

        public abstract string Checking { get; }

        public abstract string ExtractFile { get; }
        public abstract string UpdateDone { get; }

        public abstract string UpdateNotRequired { get; }

        public abstract string UpdateRequired { get; }
        public abstract string InvalidPatchFile { get; }

        public abstract string PatcherBrokeClient { get; }

        public abstract string CurrentVersionNotFound { get; }

        public abstract string CurrentVersionIsEmpty { get; }

        public abstract string CantDownloadVersion { get; }
    }
}
