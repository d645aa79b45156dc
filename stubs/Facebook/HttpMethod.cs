// Stand-in for the Facebook SDK's HttpMethod: the verbs of a graph request.
namespace Facebook
{
    public enum HttpMethod { GET, POST, DELETE }
}
