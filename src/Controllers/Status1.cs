/*
 * The body of a Mailchimp list member PUT: the member's email address and status.
 */
using Newtonsoft.Json;

namespace Wellenix.Controllers
{
    public class Status1<TEmail, TStatus>
    {
        public Status1(TEmail emailAddress, TStatus status)
        {
            EmailAddress = emailAddress;
            Status = status;
        }

        [JsonProperty("email_address")]
        public TEmail EmailAddress { get; set; }

        [JsonProperty("status")]
        public TStatus Status { get; set; }
    }
}
