/*
 * Holds one fair news entry as a SQLite row, plus two view-only members kept out of the table.
 * Only IsSelected raises PropertyChanged when set; the stored columns are plain auto-properties
 * that notify nothing.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace xframe.Model
{
    public class FairsNews : INotifyPropertyChanged
    {

        /// <summary>
        /// AutoIncrement lets SQLite assign Id on insert, and PrimaryKey makes it the row's
        /// identity.
        /// </summary>
        [SQLite.Net.Attributes.AutoIncrement]
        [SQLite.Net.Attributes.PrimaryKey]
        public int Id { get; set; }

        public int IdFair { get; set; }

        public string IdExhibitor { get; set; }

        public string HeadLine { get; set; }

        public long Date { get; set; }

        public int V { get; set; }

        public string Deleted { get; set; }

        public string Description { get; set; }

        #region Event

        public event PropertyChangedEventHandler PropertyChanged;
      

        protected void OnPropertyChanged([CallerMemberName] String propertyName = null)
        {
            // The null check skips raising the event when no handler is attached.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion


        /// <summary>
        /// Ignore keeps selection out of the table, so it is never saved.
        /// </summary>
        [SQLite.Net.Attributes.Ignore]
        public bool IsSelected
        {
            get { return _IsSelected; }
            set { _IsSelected = value; OnPropertyChanged("IsSelected"); }
        }

        [SQLite.Net.Attributes.Ignore]
        public int Index
        {
            get;
            set;
        }
        private bool _IsSelected;


    }
}
