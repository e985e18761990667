/*
 * One row of the week-at-a-glance grid: a time of day and, for each day of the week (Sunday is
 * day 1), the appointment booked then.
 */
using System;

namespace ELLERA.Common.Models
{
    public class WeekAtAGlanceInfo : IWeekAtAGlanceInfo
    {
        public DateTime StartDateTime { get; set; }
        public int IdDay1 { get; set; }
        public string NameDay1 { get; set; }
        public int IdDay2 { get; set; }
        public string NameDay2 { get; set; }
        public int IdDay3 { get; set; }
        public string NameDay3 { get; set; }
        public int IdDay4 { get; set; }
        public string NameDay4 { get; set; }
        public int IdDay5 { get; set; }
        public string NameDay5 { get; set; }
        public int IdDay6 { get; set; }
        public string NameDay6 { get; set; }
        public int IdDay7 { get; set; }
        public string NameDay7 { get; set; }
        public bool IsPreviousApptTimeTheSame { get; set; }

        /// <summary>
        /// The row's time as the day view shows it, for example "9:05a".
        /// </summary>
        public string Start
        {
            get { return this.StartDateTime.ToString("h:mmt").ToLower(); }
        }
    }
}
