using System.Collections.Generic;

/// <summary>
/// A verified payment: who paid, for which purchasable (its tCode), and the request's data.
/// </summary>
public class Transaction
{
    public string Username;
    public string IAPCode;
    public List<string> Data = new List<string>();
}
