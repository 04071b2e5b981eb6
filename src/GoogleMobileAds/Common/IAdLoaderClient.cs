#if !UNITY_EDITOR
using GoogleMobileAds.Api;
using GoogleMobileAds.Common;
using System;

namespace GoogleMobileAds.Common
{
    // This interface provides functionality to load an ad.
    public interface IAdLoaderClient
    {
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        event EventHandler<CustomNativeEventArgs> OnCustomNativeTemplateAdLoaded;

        void LoadAd(AdRequest request);
    }
}
#endif
