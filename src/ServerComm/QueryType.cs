/*
 * Internal choice between the two request kinds, Get and Post.
 */
namespace OpenSesameApp.ServerComm
{
    internal enum QueryType
    {
        Get,
        Post
    }
}
