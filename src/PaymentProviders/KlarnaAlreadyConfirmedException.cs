using System;

namespace Wellenix.PaymentProviders
{
    /// <summary>
    /// Thrown by KlarnaApiClient.ConfirmOrder when the order to confirm has no payment.
    /// </summary>
    public class KlarnaAlreadyConfirmedException : Exception
    {
    }
}
