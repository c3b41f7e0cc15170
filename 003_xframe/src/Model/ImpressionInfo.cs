/*
 * Holds upload settings as five public string fields, with no parsing or checks.
 */
namespace xframe.Model {
    public class ImpressionInfo {
        public string UploadMaxSize;
        public string UploadLag;
        public string UploadState;
        public string UploadValidFrom;
        public string UploadValidTo;
    }
}
