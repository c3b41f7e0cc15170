/*
 * Holds a token, a host and an id as three public string fields, with no logic.
 */
namespace xframe.Model {
    public class FairsMetaInfo {
        public string Token;
        public string Host;
        public string Id;
    }
}
