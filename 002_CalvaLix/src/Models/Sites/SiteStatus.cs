/*
 * A site's known reachability; Unknown is not counted as downtime.
 */
namespace CalvaLix.Models.Sites
{
    public enum SiteStatus
    {
        Unknown,
        Online,
        Offline,
    }
}
