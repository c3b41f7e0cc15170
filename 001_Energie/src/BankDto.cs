/*
 * Holds bank data, with lowercase property names used as JSON field names.
 */
namespace Energie
{
    public class BankDto
    {
        public long? blz { get; set; }
        public string name { get; set; }
        public string bic { get; set; }
        public long? id { get; set; }
    }
}
