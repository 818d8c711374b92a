/*
 * Empty marker type that tags its assembly for uCommerce web services and NHibernate mappings.
 */
using UCommerce.Web.Api;
using UCommerce.EntitiesV2;

namespace Wellenix.Services
{
	public class AssemblyTag : IContainsWebservices, IContainsNHibernateMappingsTag
	{
	}
}
