/*
 * Supplies the German texts for the patcher client by overriding every abstract string of
 * LanguageBase with a fixed literal. LanguageControll creates a new instance of this class each
 * time its language property is read while the selected language is Languages.German. Prefix texts
 * end in a space and the three whole status messages do not, in the same layout as the English
 * class.
 */
using MGPatcherClient.Core;

namespace MGPatcherClient.ClientLanguages
{
    public class German : LanguageBase
    {
        /// <summary>
        /// This has no fields, so nothing has to be set before a getter is used.
        /// </summary>
        public German()
        {

        }

        public override string Version
        {
            get
            {
                return "Version ";
            }
        }

        public override string CheckVersion
        {
            get
            {
                return "Überprüfe Version";
            }
        }

        public override string DownloadingFile
        {
            get
            {
                return "Lade Datei herunter ";
            }
        }

        public override string Open
        {
            get
            {
                return "Öffnen ";
            }
        }

        public override string Removing
        {
            get
            {
                // This returns the same literal as the English class for this property. The
                // override is still needed because the base property is abstract.
                return "Removing ";
            }
        }

        public override string Add
        {
            get
            {
                return "Füge hinzu ";
            }
        }

        public override string Modifing
        {
            get
            {
                return "Modifiziere ";
            }
        }

        public override string Checking
        {
            get
            {
                // This also matches the English literal, trailing space included.
                return "Checking ";
            }
        }

        public override string ExtractFile
        {
            get
            {
                return "Extrahiere Datei ";
            }
        }
        public override string UpdateDone
        {
            get
            {
                return "Update fertig ";
            }
        }

        public override string UpdateNotRequired
        {
            get
            {
                // This is a complete message with no trailing space, like UpdateRequired and
                // CheckVersion in this class.
                return "Update nicht erforderlich";
            }
        }

        public override string UpdateRequired
        {
            get
            {
                return "Update erforderlich";
            }
        }

        public override string InvalidPatchFile
        {
            get
            {
                return "Ungültige Patch Datei ";
            }
        }

        public override string PatcherBrokeClient
        {
            get
            {
                return "Programm hat Spiel beschädigt ";
            }
        }

        public override string CurrentVersionNotFound
        {
            get
            {
                return "Aktuelle Versions-Datei nicht gefunden ";
            }
        }

        public override string CurrentVersionIsEmpty
        {
            get
            {
                return "Aktuelle Version ist leer ";
            }
        }

        public override string CantDownloadVersion
        {
            get
            {
                // This is the final override. All seventeen abstract members of LanguageBase are
                // covered, which is what lets LanguageControll construct this class.
                return "Kann die Version nicht herunterladen ";
            }
        }
    }
}
