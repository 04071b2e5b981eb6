namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Defines all possible values for the gender of user. Used in AdRequest.
    /// </summary>
    public enum Gender
    {
        /// <summary>
        /// Unknown is the first member, so it is the default value.
        /// </summary>
        Unknown,
        Male,
        Female
    }

    /// <summary>
    /// Defines possible native ad types.
    /// </summary>
    public enum NativeAdType
    {
        CustomTemplate,
    }
}
