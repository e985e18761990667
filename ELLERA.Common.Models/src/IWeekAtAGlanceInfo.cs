/*
 * Describes a week from StartDateTime as seven numbered days.
 */
using System;
namespace ELLERA.Common.Models {
  public interface IWeekAtAGlanceInfo {
    DateTime StartDateTime { get; set; }
    /// <summary>
    /// Each day N has an integer id in IdDayN and a name in NameDayN, set as pairs.
    /// </summary>
    int IdDay1 { get; set; }
    string NameDay1 { get; set; }
    int IdDay2 { get; set; }
    string NameDay2 { get; set; }
    int IdDay3 { get; set; }
    string NameDay3 { get; set; }
    int IdDay4 { get; set; }
    string NameDay4 { get; set; }
    int IdDay5 { get; set; }
    string NameDay5 { get; set; }
    int IdDay6 { get; set; }
    string NameDay6 { get; set; }
    int IdDay7 { get; set; }
    string NameDay7 { get; set; }
  }
}
