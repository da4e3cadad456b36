using System.IO;
using MGPatcherClient.ClientLanguages;
using UnityEngine;

namespace MGPatcherClient.Core
{
    /// <summary>
    /// The patcher's version check: the version installed now, kept in the "version" text file of the game's folder.
    /// A missing or empty file is reported through UIUpdater.MGError.
    /// </summary>
    public class MGPatcherControllVersion : MonoBehaviour
    {
        public static MGPatcherControllVersion instance;

        public string gameFolder = ".";

        public string versionFile
        {
            get { return Path.Combine(gameFolder, "version"); }
        }

        public string CurrentVersion
        {
            get
            {
                if (!File.Exists(versionFile))
                {
                    UIUpdater.MGError = LanguageControll.language.CurrentVersionNotFound + versionFile;
                    return "";
                }
                string version = File.ReadAllText(versionFile).Trim();
                if (version == "")
                {
                    UIUpdater.MGError = LanguageControll.language.CurrentVersionIsEmpty + versionFile;
                }
                return version;
            }
            set
            {
                File.WriteAllText(versionFile, value);
            }
        }

        private void Awake()
        {
            instance = this;
        }
    }
}
