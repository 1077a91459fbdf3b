// Stand-in for the client identity class that the licensing toolkit generates for a publisher
// (IdentityData.IdentityClient). It holds no publisher identity: the stand-in licence server grants
// nothing, whatever identity a request carries.
namespace IdentityData
{
    public static class IdentityClient
    {
        public static readonly byte[] IdentityData = System.Text.Encoding.UTF8.GetBytes("stand-in client identity");
    }
}
