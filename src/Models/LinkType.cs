/*
 * Lists the kinds of target a link can point to.
 */
namespace Wellenix.Models
{
	public enum LinkType
	{
		Content,
		Media,
		External
	}
}
