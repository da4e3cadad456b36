/*
 * Spanish texts for the patcher: each property overrides a LanguageBase text and returns a fixed
 * string. The updater and the version check show them in the launcher and the log. Most have a
 * file name, path, version or error appended, so those strings end in a space. CheckVersion,
 * UpdateRequired and UpdateNotRequired are shown on their own and have none. For example,
 * DownloadingFile with "1.1.zip" reads "Descargando archivo 1.1.zip".
 */
using MGPatcherClient.Core;

namespace MGPatcherClient.ClientLanguages
{
    /// <summary>
    /// Spanish texts, returned by LanguageControll when the chosen language is Languages.Spanich.
    /// </summary>
    public class Spanich : LanguageBase
    {
        public Spanich()
        {

        }

        public override string Version
        {
            get
            {
                return "Versión ";
            }
        }

        public override string CheckVersion
        {
            get
            {
                return "Comprobando versión";
            }
        }

        public override string DownloadingFile
        {
            get
            {
                return "Descargando archivo ";
            }
        }

        public override string Open
        {
            get
            {
                return "Abrir ";
            }
        }

        public override string Removing
        {
            get
            {
                return "Eliminando ";
            }
        }

        public override string Add
        {
            get
            {
                // Shown before writing a zip entry whose target file does not exist yet; Modifing
                // is shown instead when it does.
                return "Añadiendo ";
            }
        }

        public override string Modifing
        {
            get
            {
                return "Modificando ";
            }
        }

        public override string Checking
        {
            get
            {
                return "Comprobando ";
            }
        }

        public override string ExtractFile
        {
            get
            {
                return "Extrayendo archivo ";
            }
        }
        public override string UpdateDone
        {
            get
            {
                return "Actualización terminada ";
            }
        }

        public override string UpdateNotRequired
        {
            get
            {
                // Reported when no version is listed after the installed one, which ends the
                // update.
                return "Actualización no necesaria";
            }
        }

        public override string UpdateRequired
        {
            get
            {
                return "Actualización necesaria";
            }
        }

        public override string InvalidPatchFile
        {
            get
            {
                // Prefixes the zip's name when its MD5 differs or is missing, when the archive
                // fails its test, or when a path leaves the game's folder.
                return "Archivo de parche no válido ";
            }
        }

        public override string PatcherBrokeClient
        {
            get
            {
                return "El programa dañó el juego ";
            }
        }

        public override string CurrentVersionNotFound
        {
            get
            {
                // The version check appends the full path of the missing version file.
                return "Archivo de versión actual no encontrado ";
            }
        }

        public override string CurrentVersionIsEmpty
        {
            get
            {
                return "La versión actual está vacía ";
            }
        }

        public override string CantDownloadVersion
        {
            get
            {
                // Followed by the list's address or the version, then the download error.
                return "No se puede descargar la versión ";
            }
        }
    }
}
