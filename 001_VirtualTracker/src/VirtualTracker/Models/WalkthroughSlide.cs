namespace VirtualTracker.Models
{
    /// <summary>
    /// A slide of the first-run walkthrough: an image or a video with a header and a description.
    /// </summary>
    public class WalkthroughSlide
    {
        public WalkthroughSlide(string slideImage, string slideHeader, string slideDescription, bool isVideo, bool isImage, string videoUrl)
        {
            SlideImage = slideImage;
            SlideHeader = slideHeader;
            SlideDescription = slideDescription;
            IsVideo = isVideo;
            IsImage = isImage;
            VideoUrl = videoUrl;
        }

        public string SlideImage { get; set; }
        public string SlideHeader { get; set; }
        public string SlideDescription { get; set; }
        public bool IsVideo { get; set; }
        public bool IsImage { get; set; }
        public string VideoUrl { get; set; }
    }
}
