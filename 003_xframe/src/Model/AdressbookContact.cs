/*
 * Pairs a phone number with a display name and holds no logic.
 */
namespace xframe.Model {
    public class AdressbookContact {
        public string PhoneNumber { get; set; }

        public string DisplayName { get; set; }
    }
}
