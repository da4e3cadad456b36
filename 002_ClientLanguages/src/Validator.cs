using System;

/// <summary>
/// Server-side checks of names, chat and purchases.
/// </summary>
public static class Validator
{
    public static void RetreiveOfflineProfanityDB()
    {
        throw new NotImplementedException();
    }

    public static void RetreiveOfflineEmailDB()
    {
        throw new NotImplementedException();
    }

    public static void RetrieveOfflineHighRiskIPDB()
    {
        throw new NotImplementedException();
    }

    public static bool ProfanityCheck(string text)
    {
        throw new NotImplementedException();
    }

    public static string ProfanityClean(string text)
    {
        throw new NotImplementedException();
    }

    public static string CharacterClean(string text)
    {
        throw new NotImplementedException();
    }

    public static void IAPCheck(CustomMessage.IAP iap, Action<bool> onChecked)
    {
        throw new NotImplementedException();
    }
}
