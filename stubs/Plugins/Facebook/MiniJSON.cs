// Stand-in for the Facebook SDK's MiniJSON (Facebook.MiniJSON): StoreManagerFacebook names the namespace and calls nothing in it.
namespace Facebook.MiniJSON
{
    public static class Json
    {
    }
}
