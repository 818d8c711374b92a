/*
 * Declares a static Main that only assigns empty strings to three locals and then returns.
 */
using Klarna.Checkout;
using Wellenix.PaymentProviders;


namespace Wellenix.PaymentProviders.Klarna
{
    public class Checkout
    {
       
        public static void Main()
        {

            string eid = "";
            string sharedSecred = "";

            string url = "";

        }

    }
}
