using System;
using System.Collections.Generic;

/// <summary>
/// The payment providers, indexed by (int)PayProvider, and the check of finished payments.
/// </summary>
public static class PaymentCore
{
    public static List<IPayment> Providers = new List<IPayment>();

    public static Transaction Verify(string transactionID)
    {
        throw new NotImplementedException();
    }
}
