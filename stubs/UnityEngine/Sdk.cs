// Stand-in for the Google Mobile Ads and Facebook SDKs: the types that src/ names, with nothing in them.
namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
    }

    public class AdFailedToLoadEventArgs
    {
    }

    public class CustomNativeEventArgs
    {
    }
}

namespace Facebook.Unity
{
    /// VideoInterstitialImplementation only imports this namespace.
    public static class FB
    {
    }
}
