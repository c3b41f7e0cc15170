/*
 * Event row stored with SQLite.Net, plus two in-memory properties and two read-only date strings.
 * DateFrom and DateTo are integers turned into local times by ToLocalDateTime. FormattedDate and
 * FormattedDateTime shorten the range by the day, month or year both ends share, and a DateTo of 0
 * marks an open end. Month names come from the current culture, because the formats use MMMM.
 */
using System;
using SQLite.Net.Attributes;

namespace xframe.Model
{
    public class Event
    {
        public Event() { }

        #region Columns Persistence SQLite
        [AutoIncrement]
        [PrimaryKey]
        public int Id { get; set; }

        public int IdApp { get; set; }
        public int IdFair { get; set; }
        public string Title { get; set; }
        public int DateFrom { get; set; }
        public int DateTo { get; set; }
        public string Speaker { get; set; }
        public string Location { get; set; }
        public int Type { get; set; }
        public int V { get; set; }
        public int Deleted { get; set; }
        public string Description { get; set; }
        #endregion

        #region Columns NotPersistence SQLite
        /// <summary>
        /// Index and EnableSelection are marked Ignore, so SQLite.Net never stores them and they
        /// exist only in memory.
        /// </summary>
        [Ignore]
        public int Index { get; set; }

        [Ignore]
        public bool EnableSelection { get; set; }
        #endregion

        public string FormattedDate {
            get {
                var from = Convert.ToInt64(DateFrom).ToLocalDateTime();
                // A DateTo of 0 means no end, so only the start date is shown.
                var to = DateTo == 0 ? from : Convert.ToInt64(DateTo).ToLocalDateTime();

                // On the same day, only the start date is printed, which is also the result when
                // DateTo is 0.
                if (from.Day == to.Day && from.Month == to.Month && from.Year == to.Year) {
                    return from.ToString("dd. MMMM yyyy");
                }

                // In the same month, the days are joined: a range from the 3rd to the 5th gives
                // '03. - 05.' followed by the end's month and year.
                if (from.Month == to.Month && from.Year == to.Year) {
                    return from.ToString("dd. - ") + to.ToString("dd. MMMM yyyy");
                }

                if (from.Year == to.Year) {
                    return from.ToString("dd. MMMM yyyy - ") + to.ToString("dd. MMMM yyyy");
                }

                // Different years print both full dates joined with ', - '.
                return from.ToString("dd. MMMM yyyy, - ") + to.ToString("dd. MMMM yyyy");
            }
        }

        public string FormattedDateTime {
            get {
                var from = Convert.ToInt64(DateFrom).ToLocalDateTime();
                var toInt = Convert.ToInt64(DateTo);
                // to is built even when DateTo is 0, but it is only used after the zero check
                // below.
                var to = Convert.ToInt64(DateTo).ToLocalDateTime();

                // An open end shows the start date with its time instead of a range.
                if (toInt == 0) {
                    return from.ToString("dd. MMMM yyyy, HH:mm");
                }

                // On the same day, the date is printed once, followed by the start and end times,
                // as in '..., 10:00 - 12:00'.
                if (from.Day == to.Day && from.Month == to.Month && from.Year == to.Year) {
                    return from.ToString("dd. MMMM yyyy") + ", " + from.ToString("HH:mm") + " - " + to.ToString("HH:mm");
                }

                if (from.Month == to.Month && from.Year == to.Year) {
                    return from.ToString("dd. - ") + to.ToString("dd. MMMM yyyy");
                }

                if (from.Year == to.Year) {
                    return from.ToString("dd. MMMM yyyy - ") + to.ToString("dd. MMMM yyyy");
                }

                return from.ToString("dd. MMMM yyyy, - ") + to.ToString("dd. MMMM yyyy");
            }
        }
    }
}
