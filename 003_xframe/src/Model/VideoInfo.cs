/*
 * Describes one video by version, app id, Url and title, with no behaviour.
 */
namespace xframe.Model {
    public class VideoInfo {
        public long Version { get; set; }
        public string IdApp { get; set; }
        public string Url { get; set; }
        public string Title { get; set; }
    }
}
