/// <summary>
/// Payment providers; the value is sent as CustomMessage.IAP.provID and indexes
/// PaymentCore.Providers.
/// </summary>
public enum PayProvider
{
    Paypal
}
