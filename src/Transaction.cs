using System.Collections.Generic;
using Barebones.Networking;

/// <summary>
/// One purchase request: who asked (and on which gateway peer), for which purchasable (its tCode),
/// the request's data, and how far it got: paid once the provider confirmed it, verified once its
/// currency was credited.
/// </summary>
public class Transaction
{
    public string CompletionID;
    public int ProvID;
    public IPeer Peer;
    public string Username;
    public string IAPCode;
    public List<string> Data = new List<string>();
    public bool Paid;
    public bool Verified;
}
