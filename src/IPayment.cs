using Barebones.Networking;

/// <summary>
/// A payment provider: turns a purchase request into a transaction (PaymentCore.NewTransaction) and
/// the address of its payment page, and reads and checks the payment notifications it sends.
/// </summary>
public interface IPayment
{
    string GenerateTransaction(IPeer peer, CustomMessage.IAP iap);

    /// <summary>
    /// The completion id of the transaction that a notification is about, or null.
    /// </summary>
    string CompletionID(string notification);

    bool IsPaid(Transaction transaction, string notification);
}
