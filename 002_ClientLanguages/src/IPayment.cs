using Barebones.Networking;

/// <summary>
/// A payment provider: turns a purchase request into a transaction reference for the client.
/// </summary>
public interface IPayment
{
    string GenerateTransaction(IPeer peer, CustomMessage.IAP iap);
}
