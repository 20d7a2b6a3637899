/*
 * One HTTP header as a name and value pair; both are null until set.
 */
namespace CalvaLix.Models.Sites
{
    public class HttpHeader
    {
        public string Name { set; get; }
        public string Value { set; get; }
    }
}
