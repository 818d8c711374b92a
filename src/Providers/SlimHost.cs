/*
 * Configures the uCommerce ServiceStack web-API host by removing each plugin whose type name
 * contains "Markdown", "Html" or "Csv", then running the base configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Funq;
using ServiceStack.Common.Web;
using ServiceStack.WebHost.Endpoints;
using UCommerce.Infrastructure.Tracing;
using UCommerce.Web.Api;

namespace Wellenix.Providers
{
	public class SlimHost : UCommerceAppHost
	{
		//Override plugin list
		public SlimHost(IList<IContainsWebservices> containsWebserviceses)
			: base(containsWebserviceses)
		{
		}

		public override void Configure(Container container)
		{
			// SingleOrDefault throws if two plugins match the same text; when none matches, null
			// is passed to Remove.
			Plugins.Remove(Plugins.SingleOrDefault(p => p.GetType().Name.Contains("Markdown")));
			Plugins.Remove(Plugins.SingleOrDefault(p => p.GetType().Name.Contains("Html")));
			Plugins.Remove(Plugins.SingleOrDefault(p => p.GetType().Name.Contains("Csv")));
			base.Configure(container);
		}
	}
}
