namespace com.mivenia.core
{
    /// <summary>
    /// Where the picture of an image comes from.
    /// </summary>
    public enum MiveniaImageSource
    {
        Artwork,
        DigitalImage,
        AnalogPhoto,
        AnalogSlide
    }
}
