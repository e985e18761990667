/*
 * Models one dialog field whose Type, fixed at construction, decides how a stored value is read
 * and written. It may be plain text, a boolean kept as its string form, a date split into a day
 * part and a time-of-day part, or a choice from a list of PickerOption. Each constructor that
 * assigns TextValue sets Type first, because the TextValue setter branches on it. The Is…
 * properties turn Type into flags a view can bind to when choosing its control.
 */
using ELLERA.Common.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ELLERA.Common.ViewModels
{
    public class DialogFieldViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the text of text and label fields and the "True"/"False" string of switches. For
        /// date fields it keeps the last string given to TextValue, but reads come from
        /// internalDate and internalTime.
        /// </summary>
        string internalvalue;
        DateTime internalDate;
        TimeSpan internalTime;
        ObservableCollection<PickerOption> availableOptions;
        /// <summary>
        /// Starts as an option with empty ID and description, so a picker's TextValue reads ""
        /// until this is replaced. A failed lookup sets it to null, and TextValue then returns
        /// null.
        /// </summary>
        PickerOption selectedOption = new PickerOption() { ID = "", Description = "" };
        int selectedOptionIndex;
        public readonly DialogFieldType Type;
        public string Key { get; private set; }

        public string TextValue
        {
            get
            {
                if (Type == DialogFieldType.PickerText)
                    return SelectedOption?.Description;
                else if (Type == DialogFieldType.DateTime)
                {
                    // Formats with the current culture's default pattern, which is the same
                    // culture that DateTime.Parse uses in the setter. Copying one date field's
                    // TextValue into another therefore re-parses it.
                    return (internalDate.Add(internalTime)).ToString();
                }
                else
                    return internalvalue;
            }
            set
            {
                // For date fields the string is parsed and split into a day and a time. An
                // unparsable string makes DateTime.Parse throw. The raw string is still stored,
                // though reads use the split parts.
                if (Type == DialogFieldType.DateTime)
                {
                    DateTimeValue = DateTime.Parse(value);
                    OnPropertyChanged("DateTimeValue");
                }
                SetProperty(ref internalvalue, value);
            }            
        }
        public bool BoolValue
        {
            // Non-switch fields read false without parsing. For a switch, text that bool.Parse
            // does not accept as true or false throws.
            get { return IsSwitch && bool.Parse(internalvalue); }
            set
            {
                SetProperty(ref internalvalue, value.ToString());
            }
        }
        public DateTime DateTimeValue
        {
            get
            {
                // Non-date fields return the current time rather than any stored value.
                if (IsDateTime)
                {
                    return internalDate.Add(internalTime);
                }
                else
                    return DateTime.Now;
            }
            // Splits the value so that a day at 14:30 becomes internalDate at 00:00 of that day
            // and internalTime 14:30:00.
            set { SetProperty(ref internalDate, value.Date); SetProperty(ref internalTime, value.TimeOfDay); }
        }
        public DateTime DateValue
        {
            get { return internalDate; }
            // Unlike DateTimeValue, the value is stored as given. A date carrying 14:00 plus a
            // TimeValue of 09:30 therefore combines to 23:30.
            set { SetProperty(ref internalDate, value); }
        }
        public TimeSpan TimeValue
        {
            get { return internalTime; }
            set { SetProperty(ref internalTime, value); }
        }
        public ObservableCollection<PickerOption> AvailableOptions
        {
            get { return availableOptions; }
            set { SetProperty(ref availableOptions,value); }
        }
        public PickerOption SelectedOption
        {
            get { return selectedOption; }
            set { SetProperty(ref this.selectedOption, value); }
        }
        public int SelectedOptionIndex
        {
            get { return selectedOptionIndex; }
            set { SetProperty(ref selectedOptionIndex, value); }
        }


        /// <summary>
        /// The copy shares the source's AvailableOptions collection, so option changes on one field
        /// show on the other. SelectedOption is the first option whose Description equals the
        /// source's TextValue. With no match it is null and the index is -1.
        /// </summary>
        public DialogFieldViewModel(DialogFieldViewModel dialogField)
        {
            Title = dialogField.Title;
            Key = dialogField.Key;
            Type = dialogField.Type;
            TextValue = dialogField.TextValue;

            AvailableOptions = dialogField.AvailableOptions;

            if (AvailableOptions != null && AvailableOptions.Count > 0)
            {
                SelectedOption = AvailableOptions.FirstOrDefault(x => x.Description == dialogField.TextValue);
                SelectedOptionIndex = AvailableOptions.IndexOf(SelectedOption);
            }
        }

        /// <summary>
        /// Produces an empty edit-text field.
        /// </summary>
        public DialogFieldViewModel()
        {
            Title = "";
            Key = "";
            Type = DialogFieldType.EditText;
            TextValue = "";
        }

        /// <summary>
        /// The BoolValue setter stores bool.ToString, so internalvalue becomes "True" or "False".
        /// TextValue is never assigned here.
        /// </summary>
        public DialogFieldViewModel(string title,string key,bool boolValue)
        {
            Title = title;
            Key = key;
            Type = DialogFieldType.Boolean;
            BoolValue = boolValue;
        }

        /// <summary>
        /// The value passes through its string form and DateTime.Parse before reaching the day and
        /// time parts.
        /// </summary>
        public DialogFieldViewModel(string title, string key, DateTime datetime)
        {
            Title = title;
            Key = key;
            Type = DialogFieldType.DateTime;
            TextValue = datetime.ToString();
        }

        /// <summary>
        /// The time is added before formatting, so a time of 26 hours rolls into the next day.
        /// </summary>
        public DialogFieldViewModel(string title, string key, DateTime date, TimeSpan time)
        {
            Title = title;
            Key = key;
            Type = DialogFieldType.DateTime;
            TextValue = date.Add(time).ToString();
        }

        /// <summary>
        /// A plain string value makes a label field, not an edit-text field.
        /// </summary>
        public DialogFieldViewModel(string title, string key, string value)
        {
            Title = title;
            Key = key;
            Type = DialogFieldType.Label;
            TextValue = value;
        }

        public DialogFieldViewModel(string title, string key)
        {
            Title = title;
            Key = key;
            Type = DialogFieldType.EditText;
            TextValue = String.Empty;
        }

        /// <summary>
        /// Type is chosen by the caller. DateTime sends value through DateTime.Parse, while Boolean
        /// stores value for BoolValue to parse later.
        /// </summary>
        public DialogFieldViewModel(string title, string key, string value, DialogFieldType type)
        {
            Title = title;
            Key = key;
            Type = type;
            TextValue = value;


        }

        /// <summary>
        /// TextValue is assigned before any options exist, and on a picker it only writes text that
        /// is never read. The options are copied into a new collection. The selection is the first
        /// option whose Description equals selectedValue, or null with index -1 when none matches.
        /// </summary>
        public DialogFieldViewModel(string title, string key, IEnumerable<PickerOption> values, string selectedValue)
        {
            Title = title;
            Key = key;
            Type = DialogFieldType.PickerText;
            TextValue = "";
            
            AvailableOptions = new ObservableCollection<PickerOption>(values);
            SelectedOption = AvailableOptions.FirstOrDefault(x => x.Description == selectedValue);
            SelectedOptionIndex = AvailableOptions.IndexOf(SelectedOption);
        }
        /// <summary>
        /// Each flag tests a single Type value, so at most one of them is true for any field.
        /// </summary>
        public bool IsTextDisplay => Type == DialogFieldType.Label;

        public bool IsTextEntry => Type == DialogFieldType.EditText;

        public bool IsTextPicker => Type == DialogFieldType.PickerText;
        public bool IsNumberEntry => Type == DialogFieldType.EditNumber;

        public bool IsDateTime => Type == DialogFieldType.DateTime;

        public bool IsSwitch => Type == DialogFieldType.Boolean;
    }
}
