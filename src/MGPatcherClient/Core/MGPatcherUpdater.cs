// The update server: a folder (file://) or web folder (http/https) at serverUrl that holds
//   versions.txt    one line per version, oldest first: "<version> <MD5 of <version>.zip, hex>", e.g.
//                   "1.1 9e107d9d372bb6826bd81d3542a419d6"; the first (base) version needs no MD5 and no zip.
//   <version>.zip   the patch from the version listed before it to <version>. Each file entry is a file added or
//                   changed, at its path in the game's folder ("Data/level.txt"); the entry "removed.txt", if any,
//                   lists the paths of the files it removes, one a line.
// The patches listed after the installed version (all of them if it is not listed) are applied in order; a patch
// whose MD5 differs, that is no sound zip or that names a path outside the game's folder is not applied. After each
// patch the game folder's "version" file holds its version; once all are applied, the launcher restarts the game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;
using MGPatcherClient.ClientLanguages;
using UnityEngine;

namespace MGPatcherClient.Core
{
    /// <summary>
    /// Downloads and applies patches; steps show in the launcher's text and the log, faults go to UIUpdater.MGError.
    /// </summary>
    public class MGPatcherUpdater : MonoBehaviour
    {
        public static MGPatcherUpdater instance;

        public string serverUrl = "http://127.0.0.1/update";

        private bool updating;

        private void Awake()
        {
            instance = this;
        }

        public void StartUpdate()
        {
            if (!updating)
            {
                StartCoroutine(UpdateGame());
            }
        }

        private IEnumerator UpdateGame()
        {
            updating = true;
            yield return Patch();
            updating = false;
        }

        private IEnumerator Patch()
        {
            MGPatcherControllVersion versions = MGPatcherControllVersion.instance;
            Report(LanguageControll.language.CheckVersion);
            string current = versions.CurrentVersion;
            if (current == "")
            {
                Report(UIUpdater.MGError);
                yield break;
            }

            WWW list = new WWW(Address("versions.txt"));
            yield return list;
            if (list.error != null)
            {
                Fault(LanguageControll.language.CantDownloadVersion + list.url + " " + list.error);
                yield break;
            }
            List<string[]> lacking = new List<string[]>();
            foreach (string line in list.text.Split('\n'))
            {
                string[] fields = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 0)
                {
                    continue;
                }
                if (fields[0] == current)
                {
                    lacking.Clear();
                }
                else
                {
                    lacking.Add(fields);
                }
            }
            if (lacking.Count == 0)
            {
                Report(LanguageControll.language.UpdateNotRequired);
                yield break;
            }
            Report(LanguageControll.language.UpdateRequired);

            foreach (string[] fields in lacking)
            {
                string name = fields[0] + ".zip";
                Report(LanguageControll.language.DownloadingFile + name);
                WWW download = new WWW(Address(name));
                yield return download;
                if (download.error != null)
                {
                    Fault(LanguageControll.language.CantDownloadVersion + fields[0] + " " + download.error);
                    yield break;
                }
                Report(LanguageControll.language.Checking + name);
                byte[] bytes = download.bytes;
                if (fields.Length < 2 || !string.Equals(Convert.ToHexString(MD5.HashData(bytes)), fields[1], StringComparison.OrdinalIgnoreCase))
                {
                    Fault(LanguageControll.language.InvalidPatchFile + name);
                    yield break;
                }
                ZipFile zip = null;
                bool sound;
                try
                {
                    zip = new ZipFile(new MemoryStream(bytes));
                    sound = zip.TestArchive(true) && Inside(zip);
                }
                catch (Exception)
                {
                    sound = false;
                }
                using (zip)
                {
                    if (!sound)
                    {
                        Fault(LanguageControll.language.InvalidPatchFile + name);
                        yield break;
                    }
                    try
                    {
                        Apply(zip, name);
                    }
                    catch (Exception e)
                    {
                        Fault(LanguageControll.language.PatcherBrokeClient + name + " " + e.Message);
                        yield break;
                    }
                }
                versions.CurrentVersion = fields[0];
                yield return null;
            }
            Report(LanguageControll.language.UpdateDone + versions.CurrentVersion);
            UIUpdater launcher = FindObjectOfType<UIUpdater>();
            if (launcher != null)
            {
                launcher.restart();
            }
        }

        private void Apply(ZipFile zip, string name)
        {
            Report(LanguageControll.language.ExtractFile + name);
            foreach (ZipEntry entry in zip)
            {
                if (!entry.IsFile || entry.Name == "removed.txt")
                {
                    continue;
                }
                string path = GamePath(entry.Name);
                Report((File.Exists(path) ? LanguageControll.language.Modifing : LanguageControll.language.Add) + entry.Name);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (Stream input = zip.GetInputStream(entry))
                using (FileStream output = File.Create(path))
                {
                    input.CopyTo(output);
                }
            }
            foreach (string removed in Removed(zip))
            {
                Report(LanguageControll.language.Removing + removed);
                File.Delete(GamePath(removed));
            }
        }

        private static List<string> Removed(ZipFile zip)
        {
            List<string> removed = new List<string>();
            ZipEntry entry = zip.GetEntry("removed.txt");
            if (entry != null)
            {
                using (StreamReader reader = new StreamReader(zip.GetInputStream(entry)))
                {
                    foreach (string line in reader.ReadToEnd().Split('\n'))
                    {
                        if (line.Trim() != "")
                        {
                            removed.Add(line.Trim());
                        }
                    }
                }
            }
            return removed;
        }

        private bool Inside(ZipFile zip)
        {
            string root = Path.GetFullPath(MGPatcherControllVersion.instance.gameFolder) + Path.DirectorySeparatorChar;
            List<string> names = Removed(zip);
            foreach (ZipEntry entry in zip)
            {
                names.Add(entry.Name);
            }
            foreach (string name in names)
            {
                if (!GamePath(name).StartsWith(root))
                {
                    return false;
                }
            }
            return true;
        }

        private string GamePath(string name)
        {
            return Path.GetFullPath(Path.Combine(MGPatcherControllVersion.instance.gameFolder, name));
        }

        private string Address(string name)
        {
            return serverUrl.TrimEnd('/') + "/" + name;
        }

        private void Fault(string text)
        {
            Report(text);
            UIUpdater.MGError = text;
        }

        private void Report(string text)
        {
            Debug.Log(text);
            UIUpdater launcher = FindObjectOfType<UIUpdater>();
            if (launcher != null && launcher.textUpdate != null)
            {
                launcher.textUpdate.text = text;
            }
        }
    }
}
