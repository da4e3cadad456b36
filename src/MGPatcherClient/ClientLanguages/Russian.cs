/*
 * Supplies the Russian texts for the patcher client by overriding every abstract string of
 * LanguageBase with a fixed literal. LanguageControll returns a new instance of this class when
 * the selected language is Languages.Russian. Most prefix texts end in a space, and the whole
 * status messages do not.
 */
using MGPatcherClient.Core;

namespace MGPatcherClient.ClientLanguages
{
    public class Russian : LanguageBase
    {
        /// <summary>
        /// With no fields to set up, the constructor is empty and every instance behaves the same.
        /// </summary>
        public Russian()
        {

        }

        public override string Version
        {
            get
            {
                // Ends in a space so that text appended after it stays separated from the word.
                return "Версия ";
            }
        }

        /// <summary>
        /// This is a whole message with no trailing space, like UpdateNotRequired and UpdateRequired.
        /// </summary>
        public override string CheckVersion
        {
            get
            {
                return "Проверка версии";
            }
        }

        public override string DownloadingFile
        {
            get
            {
                // Returns the same interned literal on each call, so repeated reads do not build
                // new strings.
                return "Скачивание файла ";
            }
        }

        public override string Open
        {
            get
            {
                return "Открытие ";
            }
        }

        public override string Removing
        {
            get
            {
                return "Удаление ";
            }
        }

        public override string Add
        {
            get
            {
                return "Добавление ";
            }
        }

        public override string Modifing
        {
            get
            {
                return "Изменение ";
            }
        }

        public override string Checking
        {
            get
            {
                return "Проверка ";
            }
        }

        public override string ExtractFile
        {
            get
            {
                return "Извлечение файла";
            }
        }
        public override string UpdateDone
        {
            get
            {
                // Unlike the other languages' UpdateDone texts, this one ends with an exclamation
                // mark before its trailing space.
                return "Обновление завершено! ";
            }
        }

        public override string UpdateNotRequired
        {
            get
            {
                // As a finished status line, this message carries no trailing space.
                return "Обновление не требуется";
            }
        }

        public override string UpdateRequired
        {
            get
            {
                return "Требуется обновление";
            }
        }

        public override string InvalidPatchFile
        {
            get
            {
                // The trailing space follows the same pattern as the other prefix texts in this
                // class.
                return "Патч фаил поврежден ";
            }
        }

        public override string PatcherBrokeClient
        {
            get
            {
                return "Программа сломала игру ";
            }
        }

        public override string CurrentVersionNotFound
        {
            get
            {
                return "Файл текущей версии не существует ";
            }
        }

        public override string CurrentVersionIsEmpty
        {
            get
            {
                return "Нет информации о текущей версии ";
            }
        }

        public override string CantDownloadVersion
        {
            get
            {
                // This is the last of the seventeen overrides the base class requires. Leaving any
                // of them out would stop this class from compiling, and with it the Russian branch
                // in LanguageControll.
                return "Невозможно скачать файл версии ";
            }
        }
    }
}
