/*
 * Contact row stored through SQLite.Net: Id is generated by the database, while the other columns
 * hold linking ids, phone, mail and address data as plain values.
 */
using System;
using SQLite.Net.Attributes;

namespace xframe.Model
{
    public class Contact
    {
        #region Public Properties
        /// <summary>
        /// As an auto-increment primary key, Id is assigned by SQLite.Net when the row is inserted.
        /// </summary>
        [AutoIncrement]
        [PrimaryKey]
        public int Id { get; set; }
        public int IdApp { get; set; }
        public int IdMaster { get; set; }
        public int MasterType { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public string Fon { get; set; }
        public string Mobile { get; set; }
        public string Fax { get; set; }
        public string EMail { get; set; }
        public string Street { get; set; }
        public string Zip { get; set; }
        public string Town { get; set; }

        public string IdExhibitor { get; set; }
        public int Deleted { get; set; }
        public int Version { get; set; }
        #endregion
    }
}
