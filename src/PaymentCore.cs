using System;
using System.Collections.Generic;
using System.Net;
using Barebones.Networking;
using UnityEngine;

/// <summary>
/// The payment providers, indexed by (int)PayProvider, and the transactions by completion id. On
/// the master it takes the providers' notifications from GameWWW's listener and, in its Update,
/// applies a transaction that its provider says is paid and confirms it to the buyer (601).
/// </summary>
public class PaymentCore : MonoBehaviour
{
    public static List<IPayment> Providers = new List<IPayment> { new PayPal() };

    static Dictionary<string, Transaction> transactions = new Dictionary<string, Transaction>();
    static Queue<string> notifications = new Queue<string>();

    void Awake()
    {
        GameWWW.MsgRecieved = Notified;
    }

    public static Transaction NewTransaction(IPeer peer, CustomMessage.IAP iap)
    {
        Transaction t = new Transaction
        {
            CompletionID = Guid.NewGuid().ToString("N"),
            ProvID = iap.provID,
            Peer = peer,
            Username = iap.username,
            IAPCode = iap.ID,
            Data = iap.data ?? new List<string>()
        };
        transactions.Add(t.CompletionID, t);
        Debug.Log("Payment: transaction " + t.CompletionID + " for " + t.Username + ", " + t.IAPCode);
        return t;
    }

    public static Transaction Find(string completionID)
    {
        Transaction t = null;
        if (completionID != null)
        {
            transactions.TryGetValue(completionID, out t);
        }
        return t;
    }

    /// <summary>
    /// The paid transaction of that completion id, once: a second call for it gives null, so its
    /// currency is credited once.
    /// </summary>
    public static Transaction Verify(string transactionID)
    {
        Transaction t = Find(transactionID);
        if (t == null || !t.Paid || t.Verified)
        {
            return null;
        }
        t.Verified = true;
        return t;
    }

    // On the listener's thread: the notification waits for the next Update.
    static void Notified(string msg, HttpListenerContext context)
    {
        lock (notifications)
        {
            notifications.Enqueue(msg);
        }
        context.Response.Close();
    }

    void Update()
    {
        while (true)
        {
            string msg;
            lock (notifications)
            {
                if (notifications.Count == 0)
                {
                    return;
                }
                msg = notifications.Dequeue();
            }
            Confirm(msg);
        }
    }

    static void Confirm(string notification)
    {
        foreach (IPayment provider in Providers)
        {
            Transaction t = Find(provider.CompletionID(notification));
            if (t == null || Providers[t.ProvID] != provider || t.Paid)
            {
                continue;
            }
            if (!provider.IsPaid(t, notification))
            {
                Debug.Log("Payment: transaction " + t.CompletionID + " is not paid");
                continue;
            }
            t.Paid = true;
            Debug.Log("Payment: transaction " + t.CompletionID + " is paid");
            GameServer.ApplyTransaction(t);
            t.Peer.SendMessage(OpCodes.IAPConfirm, new CustomMessage.IAP
            {
                provID = t.ProvID,
                completionID = t.CompletionID,
                ID = t.IAPCode,
                username = t.Username,
                address = string.Empty,
                data = t.Data
            });
        }
    }
}
