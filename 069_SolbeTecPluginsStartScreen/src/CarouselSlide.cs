namespace SolbeTec.Plugins.StartScreen
{
    public class CarouselSlide
    {
        /// <summary>
        /// URL for the slide image that will be displayed in the Banner
        /// </summary>
        private string m_imageUrl;
        /// <summary>
        /// Setting a new URL also recomputes the cache file path. Assigning the same value leaves
        /// LocalFilename untouched.
        /// </summary>
        public string ImageUrl
        {
            get { return m_imageUrl; }
            set 
            {
                if (m_imageUrl == value) return;

                m_imageUrl = value;
                // The cache path is derived from the URL with a "Banner" category and a ".png"
                // extension.
                LocalFilename = SSDownloadCache.UrlToCacheFile(ImageUrl, "Banner", ".png");
            }
        }

        /// <summary>
        /// URL to launch if the Banner slide is clicked
        /// </summary>
        public string Link { get; set; }

        /// <summary>
        /// Where on disk is the texture. Will default to a local result, but wil also cache result if the the Url has changed
        /// </summary>
        public string LocalFilename { get; set; }

        /// <summary>
        /// Eval, Pro or Ultimate
        /// </summary>
        public string SubscriptionType { get; set; }

        /// <summary>
        /// Over-ride text on Banner image
        /// </summary>
        public string Title { get; set; }

        public CarouselSlide(string _imageUrl, string _link, string _subsType, string _title)
        {
            // Assigned through the property so that LocalFilename is computed during construction.
            ImageUrl = _imageUrl;
            Link = _link;
            SubscriptionType = _subsType;
            Title = _title;
        }
    }
}
