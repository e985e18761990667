/*
 * Runs an add-patient form that either creates a new patient through the data provider or returns
 * an existing duplicate to whoever opened the form. Most field setters rerun a required-field
 * check that turns the Save button on or off. The Done command calls SavePatient, which reformats
 * the date of birth and phone numbers and checks their lengths. On the first press it searches for
 * duplicates and, if any are found, switches to a duplicate view and stops. A second press then
 * returns the selected duplicate or creates the patient anyway. Every ending goes through the
 * constructor's callback: the new or chosen patient on success, null when the form is cancelled.
 */
using ELLERA.Common.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace ELLERA.Common.ViewModels
{
    class AddPatientViewModel : BaseViewModel<PatientInfo>
    {
        /// <summary>
        /// Only the callback constructor sets returnCallback, DupeItems, NewItem and genderOptions;
        /// this constructor leaves them null.
        /// </summary>
        public AddPatientViewModel() : base()
        {
        }

        /// <summary>
        /// Receives the created patient, the chosen duplicate, or null when Cancel is pressed
        /// outside the duplicate view.
        /// </summary>
        Action<PatientInfo> returnCallback;

        /// <summary>
        /// Plain setter with no change notification; SavePatient writes the form values into this
        /// object, and ResetQuickAdd replaces it with a fresh PatientInfo.
        /// </summary>
        PatientInfo patientBeingAdded;
        public PatientInfo PatientBeingAdded
        {
            get => patientBeingAdded;
            set
            {
                patientBeingAdded = value;
            }
        }

        /// <summary>
        /// The order matters: genderOptions must be created before LoadGenderData adds to it.
        /// LoadPatientIntoModel then pushes the empty PatientInfo through the setters, which also
        /// runs the first required-field check.
        /// </summary>
        public AddPatientViewModel(Action<PatientInfo> callback) : base()
        {
            returnCallback = callback;
            PatientBeingAdded = new PatientInfo();
            DupeItems = new ObservableCollection<PatientInfo>();
            NewItem = new ObservableCollection<PatientInfo>();
            genderOptions = new Dictionary<int, string>();

            LoadGenderData();

            LoadPatientIntoModel(PatientBeingAdded);

            // Any time we need to clear the page after a login of a different user...
            //  we subscribe to the login complete message coming out of the homepage
            //  and then clear the page.
            MessagingCenter.Subscribe<BaseViewModel>(this, "LoginComplete", (o3) =>
            {
                // Clearing goes through the setters, so Save is disabled again for the next user.
                ClearAddPatientFields();
            });
        }

        void LoadGenderData()
        {
            // Keys start at 1 because SelectedGenderIndex maps picker index i to key i + 1. The
            // trailing spaces are part of the value and are stored into Gender as they are.
            GenderOptions.Add(1, "Female    ");
            GenderOptions.Add(2, "Male    ");
        }

        void LoadPatientIntoModel(PatientInfo patientInfo)
        {
            // Null or empty values become string.Empty, so the setters and the later Trim calls in
            // SavePatient never see null.
            FirstName = string.IsNullOrEmpty(patientInfo.FirstName) ? string.Empty : patientInfo.FirstName;
            MiddleName = string.IsNullOrEmpty(patientInfo.MiddleName) ? string.Empty : patientInfo.MiddleName;
            LastName = string.IsNullOrEmpty(patientInfo.LastName) ? string.Empty : patientInfo.LastName;
            // new DateTime(1, 1, 1) is DateTime.MinValue, the default for an unset DateTime, so an
            // unset date of birth shows as an empty field.
            DOB = patientInfo.DOB==new DateTime(1, 1, 1) ? string.Empty : patientInfo.DOB.ToShortDateString();
            HomePhone = string.IsNullOrEmpty(patientInfo.HomePhone) ? string.Empty : patientInfo.HomePhone;
            MobilePhone = string.IsNullOrEmpty(patientInfo.MobilePhone) ? string.Empty : patientInfo.MobilePhone;
            Gender = string.IsNullOrEmpty(patientInfo.Gender) ? string.Empty : patientInfo.Gender;
        }

        /// <summary>
        /// Every validation failure sets AlertExceptionMessage, sends DisplayExceptionAlert, clears
        /// busy and returns, leaving the form fields as typed. The trimmed names are written into
        /// patientInfo before the date check runs, so the object can be partly updated even when a
        /// later check fails.
        /// </summary>
        async void SavePatient(PatientInfo patientInfo)
        {
            patientInfo.FirstName = FirstName.Trim();
            patientInfo.MiddleName = MiddleName.Trim();
            patientInfo.LastName = LastName.Trim();
            var dob = DOB;

            // DOB
            if (dob.Trim().Length==8)
            {
                // IndexOf returns -1 when there is no slash, so bare digits such as "03151980" get
                // slashes at 2 and 5 and become "03/15/1980". An 8-character value that already
                // has slashes, such as "3/5/1980", is kept as it is.
                if (dob.IndexOf("/") < 1)
                {
                    dob = dob.Insert(2, "/");
                    dob = dob.Insert(5, "/");
                }
            }
            else
            {
                AlertExceptionMessage = "DOB Length must be 8 digits";
                MessagingCenter.Send(this, "DisplayExceptionAlert");
                IsViewModelBusy = false;
                return;
            }
            // The invariant culture reads the month first, so "03/15/1980" becomes March 15, 1980.
            patientInfo.DOB = Convert.ToDateTime(dob, System.Globalization.CultureInfo.InvariantCulture);

            // HomePhone
            var homePhone = HomePhone;
            // An empty home phone is allowed and stored empty. A value with ")" at position 1 or
            // later is taken as already formatted and kept.
            if (homePhone.Length > 0)
            {
                if (homePhone.IndexOf(")") < 1)
                {
                    if (homePhone.Trim().Length == 10)
                    {
                        homePhone = homePhone.Insert(0, "(");
                        if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.ELLERA)
                        {
                            // Example: "5551234567" becomes "(5551234567", then "(555)1234567",
                            // then "(555)123-4567".
                            homePhone = homePhone.Insert(4, ")");
                            homePhone = homePhone.Insert(8, "-");
                        }
                        else
                        {
                            // The other system adds a space: "(555" + ") " gives "(555) 1234567",
                            // and "-" at 9 gives "(555) 123-4567".
                            homePhone = homePhone.Insert(4, ") ");
                            homePhone = homePhone.Insert(9, "-");
                        }
                    }
                    else
                    {
                        AlertExceptionMessage = "Home Phone Length must be 10 digits";
                        MessagingCenter.Send(this, "DisplayExceptionAlert");
                        IsViewModelBusy = false;
                        return;
                    }
                }
            }

            patientInfo.HomePhone = homePhone;

            // MobilePhone
            var mobilePhone = MobilePhone;
            // Same rules and formats as the home phone, with its own alert message.
            if (mobilePhone.Length > 0)
            {
                if (mobilePhone.IndexOf(")") < 1)
                {
                    if (mobilePhone.Trim().Length == 10)
                    {
                        mobilePhone = mobilePhone.Insert(0, "(");
                        if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.ELLERA)
                        {
                            mobilePhone = mobilePhone.Insert(4, ")");
                            mobilePhone = mobilePhone.Insert(8, "-");
                        }
                        else
                        {
                            mobilePhone = mobilePhone.Insert(4, ") ");
                            mobilePhone = mobilePhone.Insert(9, "-");
                        }
                    }
                    else
                    {
                        AlertExceptionMessage = "Mobile Phone Length must be 10 digits";
                        MessagingCenter.Send(this, "DisplayExceptionAlert");
                        IsViewModelBusy = false;
                        return;
                    }
                }
            }
            patientInfo.MobilePhone = mobilePhone;

            // ELLERA prefers the home phone and falls back to mobile; other systems prefer mobile
            // and fall back to home. If both are empty, the primary phone is empty.
            if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.ELLERA)
            { 
                patientInfo.PrimaryPhone = string.IsNullOrEmpty(patientInfo.HomePhone) ? patientInfo.MobilePhone : patientInfo.HomePhone;
            } else {
                patientInfo.PrimaryPhone = string.IsNullOrEmpty(patientInfo.MobilePhone) ? patientInfo.HomePhone : patientInfo.MobilePhone;
            }
            patientInfo.Gender = Gender;
            // Busy is set only after validation passes; each earlier return has already cleared
            // it.
            IsViewModelBusy = true;
            //  validations done, do the work if we're not in a dupe transition
            if (!IsShowDupesVisible)
            {
                // First Done press: look for matching patients before creating anything.
                var dpdResult = await XFApp.dsProvider.SearchDuplicatePatientsAsync(patientInfo);
                if (dpdResult.IsError)
                {
                    AlertExceptionMessage = dpdResult.ErrorMsg;
                    MessagingCenter.Send(this, "DisplayExceptionAlert");
                    IsViewModelBusy = false;
                    return;
                }
                var dupePatient = dpdResult.Object;

                // add the patient info to the see if it's new or a dupe
                NewItem.Clear();
                // NewItem always holds just the entered patient, next to the matches in DupeItems.
                NewItem.Add(patientInfo);

                DupeItems.Clear();
                foreach (var i in dupePatient)
                {
                    DupeItems.Add(i);
                }

                // Example: two matches give " (2)", and none gives " (0)".
                CountOfDupes = " (" + DupeItems.Count + ")";

                // When matches exist, nothing is created. The view switches to the duplicate list
                // and waits for a second Done or a Cancel.
                if (DupeItems.Count > 0)
                {
                    IsViewModelBusy = false;
                    IsShowDupesVisible = true;
                }
                else
                {
                    var cpResult = await XFApp.dsProvider.CreatePatientAsync(patientInfo);
                    IsViewModelBusy = false;
                    if (cpResult.IsError)
                    {
                        AlertExceptionMessage = cpResult.ErrorMsg;
                        MessagingCenter.Send(this, "DisplayExceptionAlert");
                        return;
                    }
                    var newpatient = cpResult.Object;
                    // The callback runs before ResetQuickAdd, so the receiver gets the created
                    // patient while the form still holds the entered values.
                    returnCallback(newpatient);
                    ResetQuickAdd();
                }
            }
            else
            {
                //  if coming in here to add the patient (must be new from dupe view, then just go save it
                if (SelectedDupeItem != null)
                {
                    // Choosing an existing duplicate makes no service call and hands that record
                    // back unchanged.
                    IsViewModelBusy = false;
                    returnCallback(selectedDupeItem);
                    ResetQuickAdd();
                }
                else // gotta add this new patient
                {
                    // No duplicate was selected, so the entered patient is created even though
                    // matches were found.
                    IsViewModelBusy = true;
                    var cpResult = await XFApp.dsProvider.CreatePatientAsync(patientInfo);
                    IsViewModelBusy = false;
                    if (cpResult.IsError)
                    {
                        AlertExceptionMessage = cpResult.ErrorMsg;
                        MessagingCenter.Send(this, "DisplayExceptionAlert");
                        return;
                    }
                    var newpatient = cpResult.Object;
                    returnCallback(newpatient);
                    ResetQuickAdd();
                }
            }
        }

        void ResetQuickAdd()
        {
            // Clears the bound text fields first, which also disables Save. The duplicate state is
            // then reset so the next Done press searches again.
            ClearAddPatientFields();

            PatientBeingAdded = new PatientInfo();
            SelectedDupeItem = null;
            IsShowDupesVisible = false;
            IsDupeSaveEnabled = false;
            // Sent after all state is reset, so subscribers see the cleared form.
            MessagingCenter.Send(this, "ResetQuickAddFields");
        }

        void ClearAddPatientFields()
        {
            // Each of these setters reruns CheckRequiredFieldsComplete, so IsSaveEnabled ends
            // false. SelectedGenderIndex and the IsFemale/IsMale/IsUnknown flags are left
            // unchanged.
            FirstName = "";
            MiddleName = "";
            LastName = "";
            DOB = "";
            HomePhone = "";
            Gender = "";
            MobilePhone = "";
        }

        /// <summary>
        /// Save is enabled only when first name, last name, DOB and Gender are all non-empty and a
        /// non-empty DOB passes the date checks below. Middle name and both phones are optional.
        /// </summary>
        void CheckRequiredFieldsComplete()
        {
            DateTime dobDateTime;
            const string DateTimeFormat = "MM/dd/yyyy";

            //  if DOB is not complete the save button is disabled.

            if (!string.IsNullOrEmpty(DOB))
            {
                try
                {
                    Int32 dobnum;
                    string dob2;
                    dob2 = "";
                    // The value must be all digits and exactly 8 characters after trimming. Eight
                    // digits always fit in Int32. Anything else leaves dob2 empty, so
                    // TryParseExact fails.
                    if (Int32.TryParse(DOB.Trim(), out dobnum))
                    {
                        if (DOB.Trim().Length == 8)
                        {
                            // Example: "03151980" becomes "03/15/1980", which parses. "13011980"
                            // becomes "13/01/1980", which fails because 13 is not a month.
                            dob2 = DOB.Trim().Substring(0, 2) + "/" + DOB.Trim().Substring(2, 2) + "/" + DOB.Trim().Substring(4, 4);
                        }
                    }
                    var result = DateTime.TryParseExact(dob2, DateTimeFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dobDateTime);
                    if (result == false)
                    {
                        IsSaveEnabled = false;
                        return;
                    }
                    else
                    {
                        // Dates before 1 January 1890 or after today are rejected, so a future
                        // birth date keeps Save disabled.
                        if (dobDateTime < new DateTime(1890,1,1) || dobDateTime > DateTime.Today)
                        {
                            IsSaveEnabled = false;
                            return;
                        }
                    }
                }
                catch
                {
                    IsSaveEnabled = false;
                    return;
                }
            }

            // An empty DOB skips the date checks above but still fails here.
            if (FirstName != string.Empty &&
                LastName != string.Empty &&
                DOB != string.Empty &&
                Gender != string.Empty
                )
            {
                IsSaveEnabled = true;
            }
            else
            {
                IsSaveEnabled = false;
            }
        }



        #region add patient fields from the view
        public const string FirstNamePropertyName = "FirstName";
        string firstName = string.Empty;

        /// <summary>
        /// Changing either name reruns the required-field check; MiddleName below does not, because
        /// it is optional.
        /// </summary>
        public string FirstName
        {
            get => firstName;
            set
            {
                SetProperty(ref firstName, value);
                CheckRequiredFieldsComplete();
            }
        }

        public const string MiddleNamePropertyName = "MiddleName";
        string middleName = string.Empty;

        public string MiddleName
        {
            get => middleName;
            set
            {
                SetProperty(ref middleName, value);
            }
        }

        public const string LastNamePropertyName = "LastName";
        string lastName = string.Empty;

        public string LastName
        {
            get => lastName;
            set
            {
                SetProperty(ref lastName, value);
                CheckRequiredFieldsComplete();
            }
        }

        public const string DOBPropertyName = "DOB";
        string dob = string.Empty;

        /// <summary>
        /// Holds the raw typed text. CheckRequiredFieldsComplete accepts only 8 digits, and
        /// SavePatient adds slashes before parsing.
        /// </summary>
        public string DOB
        {
            get => dob;
            set
            {
                SetProperty(ref dob, value);
                CheckRequiredFieldsComplete();
            }
        }

        public const string HomePhonePropertyName = "HomePhone";
        string homePhone = string.Empty;

        /// <summary>
        /// Reruns the required-field check even though the home phone is not a required field;
        /// MobilePhone does not.
        /// </summary>
        public string HomePhone
        {
            get => homePhone;
            set
            {
                SetProperty(ref homePhone, value);
                CheckRequiredFieldsComplete();
            }
        }

        public const string MobilePhonePropertyName = "MobilePhone";
        string mobilePhone = string.Empty;

        public string MobilePhone
        {
            get => mobilePhone;
            set
            {
                SetProperty(ref mobilePhone, value);
            }
        }

        public const string GenderPropertyName = "Gender";
        string gender = string.Empty;

        public string Gender
        {
            get => gender;
            set
            {
                SetProperty(ref gender, value);
                CheckRequiredFieldsComplete();
            }
        }

        public const string IsFemalePropertyName = "IsFemale";
        bool isFemale;

        /// <summary>
        /// IsFemale, IsMale and IsUnknown behave like radio buttons: setting one true clears the
        /// other two. Setting one false changes nothing else, which stops the setters from calling
        /// each other without end.
        /// </summary>
        public bool IsFemale
        {
            get => isFemale;
            set
            {
                SetProperty(ref isFemale, value);
                if (isFemale)
                {
                    IsMale = false;
                    IsUnknown = false;
                }
            }
        }

        public const string IsMalePropertyName = "IsMale";
        bool isMale;

        public bool IsMale
        {
            get => isMale;
            set
            {
                SetProperty(ref isMale, value);
                if (isMale)
                {
                    IsFemale = false;
                    IsUnknown = false;
                } 
            }
        }

        public const string IsUnknownPropertyName = "IsUnknown";
        bool isUnknown;

        public bool IsUnknown
        {
            get => isUnknown;
            set
            {
                SetProperty(ref isUnknown, value);
                if (isUnknown)
                {
                    IsMale = false;
                    IsFemale = false;
                }
            }
        }

        public static string GenderOptionsPropertyName = "GenderOptions";
        private Dictionary<int, string> genderOptions;

        /// <summary>
        /// Keys are 1-based: 1 maps to "Female    " and 2 maps to "Male    ".
        /// </summary>
        public Dictionary<int, string> GenderOptions
        {
            get => genderOptions;
            set => SetProperty(ref genderOptions, value, GenderOptionsPropertyName);
        }

        public static string GenderOptionValuesPropertyName = "GenderOptionValues";

        /// <summary>
        /// Returns the dictionary's live value collection and raises no change notification of its
        /// own.
        /// </summary>
        public ICollection<string> GenderOptionValues
        {
            get { return genderOptions.Values; }
        }

        public static string SelectedGenderIndexPropertyName = "SelectedGenderIndex";
        private int selectedGenderIndex = -1;

        /// <summary>
        /// -1 means nothing is picked. Only picker indices 0 and 1 have a matching key.
        /// </summary>
        public int SelectedGenderIndex
        {
            get { return selectedGenderIndex; }
            set
            {
                // The early return means picking the same index again does not set Gender again,
                // even after the fields were cleared.
                if (value == selectedGenderIndex)
                {
                    return;
                }
                SetProperty(ref selectedGenderIndex, value, SelectedGenderIndexPropertyName);
                if (selectedGenderIndex >= 0)
                    Gender = GenderOptions[selectedGenderIndex + 1];
            }
        }


        public static string IsSaveEnabledPropertyName = "IsSaveEnabled";
        bool isSaveEnabled;

        public bool IsSaveEnabled
        {
            get => isSaveEnabled;
            set
            {
                SetProperty(ref isSaveEnabled, value, IsSaveEnabledPropertyName);
            }
        }


        public static string IsDupeSaveEnabledPropertyName = "IsDupeSaveEnabled";
        bool isDupeSaveEnabled;

        public bool IsDupeSaveEnabled
        {
            get => isDupeSaveEnabled;
            set
            {
                SetProperty(ref isDupeSaveEnabled, value, IsDupeSaveEnabledPropertyName);
            }
        }

        public static string AddOrDupeHeaderPropertyName = "AddOrDupeHeader";

        /// <summary>
        /// Computed from isShowDupesVisible; the IsShowDupesVisible setter raises its change
        /// notification.
        /// </summary>
        public string AddOrDupeHeader
        {
            get => isShowDupesVisible ? "Duplicate Patient Names" : "Add Patient";
        }

        public static string IsShowDupesVisiblePropertyName = "IsShowDupesVisible";
        bool isShowDupesVisible;

        public bool IsShowDupesVisible
        {
            get => isShowDupesVisible;
            set
            {
                SetProperty(ref isShowDupesVisible, value);
                OnPropertyChanged(AddOrDupeHeaderPropertyName);
            }
        }

        /// <summary>
        /// DupeItems and NewItem are created once in the constructor. SavePatient clears and
        /// refills the same instances, so their collection-changed events reach the view while the
        /// plain setters raise nothing.
        /// </summary>
        ObservableCollection<PatientInfo> dupeItems;

        public ObservableCollection<PatientInfo> DupeItems
        {
            get => dupeItems;
            set => dupeItems = value;
        }

        PatientInfo selectedDupeItem;

        /// <summary>
        /// Plain setter with no notification. SavePatient reads it on the second Done press to
        /// choose between returning this duplicate and creating the new patient.
        /// </summary>
        public PatientInfo SelectedDupeItem
        {
            get => selectedDupeItem;
            set => selectedDupeItem = value;
        }

        ObservableCollection<PatientInfo> newItem;

        public ObservableCollection<PatientInfo> NewItem
        {
            get => newItem;
            set => newItem = value;
        }

        public const string CountOfDupesPropertyName = "CountOfDupes";
        public string countOfDupes;

        public string CountOfDupes
        {
            get => countOfDupes;
            set
            {
                SetProperty(ref countOfDupes, value);
            }
        }


        public string AlertMessage { get; set; }
        #endregion

        #region commands
        public const string IgnoreGestureCommandPropertyName = "IgnoreGestureCommand";
        Command ignoreGestureCommand;

        /// <summary>
        /// Created on first access and cached in the field; the action does nothing.
        /// </summary>
        public Command IgnoreGestureCommand => ignoreGestureCommand ?? (ignoreGestureCommand = new Command(ExecuteIgnoreGestureCommand()));

        Action ExecuteIgnoreGestureCommand()
        {
            return () =>
            {
            };
        }

        public const string CancelAddPatientCommandPropertyName = "CancelAddPatientCommand";
        Command cancelAddPatientCommand;

        /// <summary>
        /// In the duplicate view, Cancel only returns to the form and keeps the typed fields.
        /// Otherwise it clears the form and reports null through the callback.
        /// </summary>
        public Command CancelAddPatientCommand => cancelAddPatientCommand ?? (cancelAddPatientCommand = new Command(ExecuteCancelAddPatientCommand()));

        Action ExecuteCancelAddPatientCommand()
        {
            return () =>
            {
                if (IsShowDupesVisible)
                {
                    IsShowDupesVisible = false;
                    IsDupeSaveEnabled = false;
                }
                else
                {
                    ResetQuickAdd();
                    returnCallback(null);
                }
            };
        }

        public const string DoneAddPatientCommandPropertyName = "DoneAddPatientCommand";
        Command doneAddPatientCommand;

        /// <summary>
        /// SavePatient is async void, so the command returns before saving finishes; the result
        /// arrives later through the callback or a DisplayExceptionAlert message.
        /// </summary>
        public Command DoneAddPatientCommand => doneAddPatientCommand ?? (doneAddPatientCommand = new Command(ExecuteDoneAddPatientCommand()));

        Action ExecuteDoneAddPatientCommand()
        {
            return () =>
            {
                SavePatient(PatientBeingAdded);
            };
        }
        #endregion
    }
}
