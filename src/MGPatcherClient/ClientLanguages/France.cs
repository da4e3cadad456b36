/*
 * Supplies the French texts for the patcher client by overriding each abstract string of
 * LanguageBase with a fixed literal. LanguageControll returns a new instance of this class when
 * the selected language is Languages.French. The property names and trailing-space pattern match
 * the English class, so callers can swap one class for the other without changing how they join
 * texts.
 */
using MGPatcherClient.Core;

namespace MGPatcherClient.ClientLanguages
{
    public class France : LanguageBase
    {
        /// <summary>
        /// This holds no state, so the fresh instance that LanguageControll builds on each lookup
        /// costs only the allocation.
        /// </summary>
        public France()
        {

        }

        public override string Version
        {
            get
            {
                // The getter returns the same literal as the English class. It still needs its own
                // override because LanguageBase declares the property abstract.
                return "Version ";
            }
        }

        public override string CheckVersion
        {
            get
            {
                // This is a whole message with no trailing space, like UpdateNotRequired and UpdateRequired in
                // every language class.
                return "Vérification de la version";
            }
        }

        public override string DownloadingFile
        {
            get
            {
                return "Filet de dovnloading ";
            }
        }

        public override string Open
        {
            get
            {
                return "Ouvert ";
            }
        }

        public override string Removing
        {
            get
            {
                return "Remuving ";
            }
        }

        public override string Add
        {
            get
            {
                return "L'add ";
            }
        }

        public override string Modifing
        {
            get
            {
                // This is also the same literal as in the English class. The override is required
                // all the same, because a class that leaves any abstract member of LanguageBase
                // unimplemented cannot be instantiated.
                return "Modifing ";
            }
        }

        public override string Checking
        {
            get
            {
                return "Chekking ";
            }
        }

        public override string ExtractFile
        {
            get
            {
                return "Extrait de filet ";
            }
        }
        public override string UpdateDone
        {
            get
            {
                return "Mise à jour dong ";
            }
        }

        public override string UpdateNotRequired
        {
            get
            {
                // Like CheckVersion above, this full status message has no trailing space,
                // matching the English text for the same property.
                return "Pas de mise à jour nécessaire";
            }
        }

        public override string UpdateRequired
        {
            get
            {
                return "Mise à jour requise";
            }
        }

        public override string InvalidPatchFile
        {
            get
            {
                return "Invalide patch fichier ";
            }
        }

        public override string PatcherBrokeClient
        {
            get
            {
                return "Programme cassé jeu ";
            }
        }

        public override string CurrentVersionNotFound
        {
            get
            {
                return "Actuel fichier de version non trouvée ";
            }
        }

        public override string CurrentVersionIsEmpty
        {
            get
            {
                return "La version actuelle est vide ";
            }
        }

        public override string CantDownloadVersion
        {
            get
            {
                // Returned unchanged on every call. The trailing space keeps it apart from text
                // appended after it, as with the other prefix texts.
                return "Vous ne pouvez pas télécharger la version ";
            }
        }
    }
}
