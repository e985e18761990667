/*
 * A timer added to a charge entry, such as the E/M timer. It starts counting when it is created.
 */
using System;

namespace ELLERA.Common.Models
{
    public class TimerItem
    {
        public TimerItem()
        {
            DateTime now = DateTime.Now;
            this.StartTime = new TimeSpan(now.Hour, now.Minute, now.Second);
        }

        public string Code { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Time of day the timer was started.
        /// </summary>
        public TimeSpan StartTime { get; set; }

        /// <summary>
        /// A section holding this timer as its only field, for the charge screen to show.
        /// </summary>
        public SuperbillSection GenerateSuperbillSection()
        {
            var section = new SuperbillSection { Title = this.Description };
            section.Fields.Add(new SuperbillField
            {
                FieldType = SuperbillFieldType.Timer,
                Code = this.Code,
                DisplayText = this.Description
            });
            return section;
        }
    }
}
