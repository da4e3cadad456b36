/*
 * Supplies the English texts for the patcher client by overriding every abstract string property
 * of LanguageBase with a fixed literal. LanguageControll returns a new instance of this class
 * whenever the selected language matches none of the five others it checks. These texts are
 * therefore the fallback for any other language value.
 */
using MGPatcherClient.Core;

namespace MGPatcherClient.ClientLanguages
{
    public class English : LanguageBase
    {
        /// <summary>
        /// The constructor holds no state and every text comes from a getter, so instances are
        /// interchangeable and cheap to create anew on each lookup.
        /// </summary>
        public English()
        {

        }

        public override string Version
        {
            get
            {
                // Like most prefix texts here, this ends in a space so that whatever a caller
                // appends after it stays separated from the word.
                return "Version ";
            }
        }

        public override string CheckVersion
        {
            get
            {
                return "Checking version";
            }
        }

        public override string DownloadingFile
        {
            get
            {
                // Returns the same interned string literal on every call, so two results compare
                // equal by value and by reference.
                return "Downloading file ";
            }
        }

        public override string Open
        {
            get
            {
                return "Open ";
            }
        }

        public override string Removing
        {
            get
            {
                return "Removing ";
            }
        }

        public override string Add
        {
            get
            {
                return "Add ";
            }
        }

        public override string Modifing
        {
            get
            {
                return "Modifing ";
            }
        }

        public override string Checking
        {
            get
            {
                return "Checking ";
            }
        }

        public override string ExtractFile
        {
            get
            {
                return "Extract file ";
            }
        }
        public override string UpdateDone
        {
            get
            {
                // Unlike UpdateNotRequired below, this status text keeps a trailing space, so text
                // joined after it needs no extra separator.
                return "Update done ";
            }
        }

        /// <summary>
        /// UpdateNotRequired, UpdateRequired and CheckVersion have no trailing space, unlike the prefix texts
        /// around them.
        /// </summary>
        public override string UpdateNotRequired
        {
            get
            {
                return "Update not required";
            }
        }

        public override string UpdateRequired
        {
            get
            {
                return "Update required";
            }
        }
        public override string InvalidPatchFile
        {
            get
            {
                return "Invalid patch file ";
            }
        }

        public override string PatcherBrokeClient
        {
            get
            {
                return "Program broke game ";
            }
        }

        public override string CurrentVersionNotFound
        {
            get
            {
                return "Current version file not found ";
            }
        }

        public override string CurrentVersionIsEmpty
        {
            get
            {
                return "Current version is empty ";
            }
        }

        public override string CantDownloadVersion
        {
            get
            {
                // This is the last of the seventeen overrides. Adding a new abstract text to
                // LanguageBase means adding a matching getter here and in every other non-abstract
                // class derived from it, or that class will not compile.
                return "Can't download version ";
            }
        }
    }
}
