/*
 * The body of a Campaign Monitor subscriber POST: the subscriber's email address.
 */
namespace Wellenix.Controllers
{
    public class Subscriber<TEmail>
    {
        public Subscriber(TEmail emailAddress)
        {
            EmailAddress = emailAddress;
        }

        public TEmail EmailAddress { get; set; }
    }
}
