#if !UNITY_EDITOR
using GoogleMobileAds.Api;
using System.Collections.Generic;

namespace GoogleMobileAds.Common
{
    // This interface provides functionality to retrieve assets from a custom native template ad.
    public interface ICustomNativeTemplateClient
    {
        // Returns the template identifier.
        string GetTemplateId();

        // Returns an asset in the form of a byte array that corresponds to the given key.
        byte[] GetImageByteArray(string key);

        // Returns the names of all the assets contained in this ad.
        List<string> GetAvailableAssetNames();

        // Returns the string value of the asset that corresponds to the asset key.
        string GetText(string key);

        // Performs a click action corresponding to a particular asset in the custom native ad.
        void PerformClick(string assetName);

        // Record an impression.
        void RecordImpression();
    }
}
#endif
