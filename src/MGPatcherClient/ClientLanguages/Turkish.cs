/*
 * Turkish texts for the patcher, each a LanguageBase property overridden to return a constant.
 * Most are prefixes: the updater appends a zip or entry name, a path, a version or an error, which
 * is why they end in a space. CheckVersion, UpdateRequired and UpdateNotRequired stand alone
 * without one. For example, UpdateDone after version 1.1 is written reads "Güncelleme tamamlandı
 * 1.1".
 */
using MGPatcherClient.Core;

namespace MGPatcherClient.ClientLanguages
{
    /// <summary>
    /// Turkish texts, returned by LanguageControll when the chosen language is Languages.Turkish.
    /// </summary>
    public class Turkish : LanguageBase
    {
        public Turkish()
        {

        }

        public override string Version
        {
            get
            {
                return "Sürüm ";
            }
        }

        public override string CheckVersion
        {
            get
            {
                return "Sürüm denetleniyor";
            }
        }

        public override string DownloadingFile
        {
            get
            {
                return "Dosya indiriliyor ";
            }
        }

        public override string Open
        {
            get
            {
                return "Aç ";
            }
        }

        public override string Removing
        {
            get
            {
                // Prefixed to each path listed in the patch's removed.txt before that file is
                // deleted.
                return "Kaldırılıyor ";
            }
        }

        public override string Add
        {
            get
            {
                return "Ekleniyor ";
            }
        }

        public override string Modifing
        {
            get
            {
                return "Değiştiriliyor ";
            }
        }

        public override string Checking
        {
            get
            {
                // Shown with the zip's name while its MD5 is being compared.
                return "Denetleniyor ";
            }
        }

        public override string ExtractFile
        {
            get
            {
                // Shown once per patch, before its entries are written.
                return "Dosya çıkarılıyor ";
            }
        }
        public override string UpdateDone
        {
            get
            {
                return "Güncelleme tamamlandı ";
            }
        }

        public override string UpdateNotRequired
        {
            get
            {
                return "Güncelleme gerekli değil";
            }
        }

        public override string UpdateRequired
        {
            get
            {
                return "Güncelleme gerekli";
            }
        }

        public override string InvalidPatchFile
        {
            get
            {
                return "Geçersiz yama dosyası ";
            }
        }

        public override string PatcherBrokeClient
        {
            get
            {
                // Followed by the zip's name and the exception message when writing or deleting a
                // patched file throws.
                return "Program oyunu bozdu ";
            }
        }

        public override string CurrentVersionNotFound
        {
            get
            {
                return "Geçerli sürüm dosyası bulunamadı ";
            }
        }

        public override string CurrentVersionIsEmpty
        {
            get
            {
                // Used when the version file holds only whitespace; its path is appended.
                return "Geçerli sürüm boş ";
            }
        }

        public override string CantDownloadVersion
        {
            get
            {
                return "Sürüm indirilemiyor ";
            }
        }
    }
}
