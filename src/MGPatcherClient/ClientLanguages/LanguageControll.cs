/*
 * Picks the LanguageBase implementation that matches the client's current language setting, so the
 * rest of the client reads its texts through one static property.
 */
using MGPatcherClient.Core;

namespace MGPatcherClient.ClientLanguages
{
    public class LanguageControll
    {
        /// <summary>
        /// The static language property needs no instance, so reading texts never requires calling
        /// this constructor.
        /// </summary>
        public LanguageControll()
        {

        }

        /// <summary>
        /// Выбор текущего языка
        /// </summary>
        public static LanguageBase language
        {
            get
            {
                // The setting is read again on every access and a new language object is built
                // each time, so a change to the setting shows on the next read. For example,
                // Languages.German yields a fresh German instance.
                if (MGProgressPatch.instance.language == Languages.Russian)
                {
                    return new Russian();
                }
                else if (MGProgressPatch.instance.language == Languages.French)
                {
                    return new France();
                }
                else if (MGProgressPatch.instance.language == Languages.German)
                {
                    return new German();
                }
                else if (MGProgressPatch.instance.language == Languages.Turkish)
                {
                    return new Turkish();
                }
                else if (MGProgressPatch.instance.language == Languages.Spanich)
                {
                    return new Spanich();
                }

                // Any value not matched by the five checks above falls through to English.
                return new English();
            }
        }
    }

}
