/*
 * Contract for storing and reading objects in a session by string key.
 */
namespace Wellenix.PaymentProviders
{
	public interface ISessionService
	{
		object GetFromSession(string key);
		void SetSession(string key, object value);
	}
}
