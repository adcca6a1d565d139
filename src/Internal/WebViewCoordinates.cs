namespace Calrora.Internal
{
    /// <summary>
    /// Where the native web view is placed over the banner, in screen pixels.
    /// </summary>
    public struct WebViewCoordinates
    {
        public float positionX;
        public float positionY;
        public float width;
        public float height;
        public float referenceResolutionWidth;
        public float referenceResolutionHeight;
        public float scaleFactor;
    }
}
