/*
 * Appointment-side models: the full detail of one booking, its colours and status choices.
 */
using System;

namespace ELLERA.Common.Models
{
    public class AppointmentDetail
    {
        public AppointmentInfo AppointmentInfo { get; set; }
        public PatientDetail PatientDetail { get; set; }
        public string ApptNote { get; set; }
    }

    /// <summary>
    /// A colour with 0-255 channels, as the practice system stores it.
    /// </summary>
    public class AppointmentColor
    {
        public int Red { get; set; }
        public int Green { get; set; }
        public int Blue { get; set; }

        /// <summary>
        /// The three channels packed as 0xRRGGBB, for comparing two colours.
        /// </summary>
        public int RGB
        {
            get { return (Red << 16) | (Green << 8) | Blue; }
        }

        /// <summary>
        /// Takes 0-1 channels, as a Forms Color gives them, and returns a new colour with each
        /// scaled to 0-255.
        /// </summary>
        public AppointmentColor RGBToAppointmentColor(double r, double g, double b)
        {
            return new AppointmentColor
            {
                Red = (int)Math.Round(r * 255.0, 0),
                Green = (int)Math.Round(g * 255.0, 0),
                Blue = (int)Math.Round(b * 255.0, 0)
            };
        }
    }

    /// <summary>
    /// One entry of the status picker: the status and the label this practice system uses for it.
    /// </summary>
    public class AppointmentStatusInfo
    {
        public AppointmentStatusEnum Status { get; set; }
        public string Description { get; set; }

        public string Name
        {
            get { return this.Description; }
        }
    }

    /// <summary>
    /// Checked_In and Checked_Out are other spellings of CheckedIn and CheckedOut.
    /// </summary>
    public enum AppointmentStatusEnum
    {
        Unconfirmed = 0,
        Confirmed = 1,
        CheckedIn = 2,
        Checked_In = CheckedIn,
        BeingSeen = 3,
        CheckedOut = 4,
        Checked_Out = CheckedOut,
        Missed = 5,
        Cancelled = 6,
        Rescheduled = 7,
        Late = 8,
    }

    public enum EligibilityStatusEnum
    {
        Unknown = 0,
        None = 1,
        NotRequired = 2,
    }
}
