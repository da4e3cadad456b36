// Stand-in for PayPal (billing: the payment provider behind PayProvider.Paypal): each request gets a
// transaction (PaymentCore.NewTransaction) and the address of a PayPal sandbox payment page for it,
// whose "custom" field is the completion id, as PayPal's payment notifications carry it. Nothing is
// ever paid: IsPaid answers false, except for a transaction that MarkPaid marked, an extra member
// for tests only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using Barebones.Networking;

public class PayPal : IPayment
{
    const string PaymentPage = "https://www.sandbox.paypal.com/cgi-bin/webscr";

    static HashSet<string> paid = new HashSet<string>();

    public string GenerateTransaction(IPeer peer, CustomMessage.IAP iap)
    {
        Transaction t = PaymentCore.NewTransaction(peer, iap);
        Purchasable item = GameServer.DB.GetIAP(iap.ID);
        return PaymentPage + "?cmd=_xclick&item_name=" + Uri.EscapeDataString(item.description)
            + "&amount=" + item.cost.ToString(CultureInfo.InvariantCulture) + "&currency_code=USD&custom=" + t.CompletionID;
    }

    public string CompletionID(string notification)
    {
        return HttpUtility.ParseQueryString(notification ?? string.Empty)["custom"];
    }

    public bool IsPaid(Transaction transaction, string notification)
    {
        lock (paid)
        {
            return paid.Contains(transaction.CompletionID);
        }
    }

    public static void MarkPaid(string completionID)
    {
        lock (paid)
        {
            paid.Add(completionID);
        }
    }
}
