/*
 * Contact entry of a fair stored with SQLite.Net and linked to its fair by IdFair.
 */
using SQLite.Net.Attributes;

namespace xframe.Model {
    public class FairsContactsInfo {
        #region Public Properties
        /// <summary>
        /// Id is a primary key without AutoIncrement, so it is not generated and must be set before
        /// insert.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        public int IdFair { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public string Fon { get; set; }
        public string Fax { get; set; }
        public string Mobile { get; set; }
        public string EMail { get; set; }
        public int Deleted { get; set; }
        #endregion
    }
}
