/*
 * Holds a postal address as four separate text parts, with no behaviour.
 */
namespace xframe.Model {
    public class Adress {
        public string Street { get; set; }
        public string HouseNumber { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
    }
}
