namespace SolbeTec.Plugins.StartScreen
{
    /// <summary>
    /// One entry of the start page's side panel as the start-page service sends it (field names are the JSON keys):
    /// a title, the address it opens, its picture (and the larger one), and the media cell it goes in.
    /// </summary>
    public class SidePanelItem
    {
        public string title { get; set; }
        public string link { get; set; }
        public string image_url { get; set; }
        public string modal_image_url { get; set; }
        public int position { get; set; }
    }
}
