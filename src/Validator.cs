using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Server-side checks of names, chat and purchases. The offline lists are the ones the master's
/// Database holds; the Retrieve calls load them.
/// </summary>
public static class Validator
{
    static List<string> profanityWords = new List<string>();
    static List<string> emailDomains = new List<string>();
    static List<string> highRiskIPs = new List<string>();

    public static void RetreiveOfflineProfanityDB()
    {
        profanityWords = Lowered(GameServer.DB.OfflineProfanityWords);
        Debug.Log("Validator: " + profanityWords.Count + " profanity words loaded");
    }

    public static void RetreiveOfflineEmailDB()
    {
        emailDomains = Lowered(GameServer.DB.OfflineEmailValidation);
        Debug.Log("Validator: " + emailDomains.Count + " e-mail domains loaded");
    }

    public static void RetrieveOfflineHighRiskIPDB()
    {
        highRiskIPs = Lowered(GameServer.DB.OfflineIPBlacklist);
        Debug.Log("Validator: " + highRiskIPs.Count + " high-risk IP addresses loaded");
    }

    static List<string> Lowered(List<string> list)
    {
        List<string> lowered = new List<string>();
        if (list != null)
        {
            foreach (string s in list)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    lowered.Add(s.Trim().ToLowerInvariant());
                }
            }
        }
        return lowered;
    }

    /// <summary>
    /// True when the text holds a listed word anywhere, in any case ("CrapLord" holds "crap"), so
    /// the caller refuses it.
    /// </summary>
    public static bool ProfanityCheck(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }
        string lowered = text.ToLowerInvariant();
        foreach (string word in profanityWords)
        {
            if (lowered.Contains(word))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Stars out every listed word, in any case ("CrapLord" gives "****Lord"). Only the match server
    /// cleans chat, and it runs no GameServer: the words are its own Database's list.
    /// </summary>
    public static string ProfanityClean(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }
        foreach (string word in Lowered(GameController.DB.OfflineProfanityWords))
        {
            int at = text.IndexOf(word, StringComparison.OrdinalIgnoreCase);
            while (at >= 0)
            {
                text = text.Substring(0, at) + new string('*', word.Length) + text.Substring(at + word.Length);
                at = text.IndexOf(word, at + word.Length, StringComparison.OrdinalIgnoreCase);
            }
        }
        return text;
    }

    static readonly string MarkupCharacters = new string(new char[]
    {
        GameNetworkStreamer.__SplitTime, GameNetworkStreamer.__SplitPair, GameNetworkStreamer.__SplitAttributes,
        GameNetworkStreamer.__SplitSubject, GameNetworkStreamer.__SplitChunk, '<', '>'
    });

    /// <summary>
    /// Drops the characters that the stream's format (GameNetworkStreamer's separators) or the chat
    /// box's rich text would read, so a line can neither split a stream entry nor restyle the box.
    /// </summary>
    public static string CharacterClean(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }
        System.Text.StringBuilder clean = new System.Text.StringBuilder();
        foreach (char c in text)
        {
            if (MarkupCharacters.IndexOf(c) < 0 && !char.IsControl(c))
            {
                clean.Append(c);
            }
        }
        return clean.ToString();
    }

    /// <summary>
    /// A request passes when it names a known purchasable and provider, and neither the buyer's IP
    /// address nor the domain of the e-mail address is on the offline lists.
    /// </summary>
    public static void IAPCheck(CustomMessage.IAP iap, Action<bool> onChecked)
    {
        if (GameServer.DB.GetIAP(iap.ID) == null || iap.provID < 0 || iap.provID >= PaymentCore.Providers.Count)
        {
            onChecked(false);
            return;
        }
        string domain = string.IsNullOrEmpty(iap.email) ? "" : iap.email.Substring(iap.email.LastIndexOf('@') + 1);
        bool listed = highRiskIPs.Contains((iap.address ?? "").Trim().ToLowerInvariant()) || emailDomains.Contains(domain.Trim().ToLowerInvariant());
        Debug.Log("Validator: purchase " + iap.ID + " for " + iap.username + (listed ? " refused, a listed address" : " passed"));
        onChecked(!listed);
    }
}
