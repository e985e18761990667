/*
 * Declares the data operations a client runs against a practice host: login and API-code checks,
 * app PIN handling, appointments and their locking, patients and intake, superbill templates,
 * billing posts and code searches. Every operation except CloseAsync, GetApiKey and the HostInfo
 * property returns a task of DataServiceResult, so callers unwrap one wrapper type for each
 * outcome.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using ELLERA.Common.Models;

namespace ELLERA.Common.Services
{
    public interface IDataServiceProvider
    {
        /// <summary>
        /// Synchronous view of host details, next to GetHostInfoAsync, which yields them as a task
        /// result.
        /// </summary>
        HostInfo HostInfo { get; }
        /// <summary>
        /// Takes the API key along with the user id and password, and yields the User inside the
        /// result.
        /// </summary>
        Task<DataServiceResult<User>> LoginToPracticeAsync(string apiKey, string userid, string password, bool logEvent);
        Task<DataServiceResult<string>> ValidateAPICodeAsync(string apiKey, string apiCode);
        /// <summary>
        /// The PIN calls go by user id: one checks whether a PIN exists, one stores it and one
        /// checks a given PIN, each yielding a bool.
        /// </summary>
        Task<DataServiceResult<bool>> IsAppPINSetForUserAsync(string userId);
        Task<DataServiceResult<bool>> SetAppPINAsync(string userId, string pin);
        Task<DataServiceResult<bool>> ValidateAppPINAsync(string userId, string pin);
        
        /// <summary>
        /// Filters by sequences of providers and resources between a start and an end date,
        /// returning an array of appointments.
        /// </summary>
        Task<DataServiceResult<AppointmentInfo[]>> GetAppointmentsAsync(IEnumerable<string> providers, IEnumerable<string> resources, DateTime startDate, DateTime endDate);
        /// <summary>
        /// Appointment ids are ints here and in create, update and delete, but strings in the lock
        /// and unlock calls, so callers convert between them.
        /// </summary>
        Task<DataServiceResult<AppointmentDetail>> GetAppointmentDetailAsync(int appointmentId);
        Task<DataServiceResult<PatientDetail>> GetPatientDetailAsync(string chartId);
        Task<DataServiceResult<ProviderInfo[]>> GetProvidersAsync();
        Task<DataServiceResult<ResourceInfo[]>> GetResourcesAsync();
        /// <summary>
        /// The result pairs the matching patients with a separate bool.
        /// </summary>
        Task<DataServiceResult<Tuple<PatientInfo[], bool>>> SearchPatientsAsync(string searchCriteria);
        Task<DataServiceResult<PatientDropDownLists>> GetPatientDropDownListsAsync();
        Task<DataServiceResult<bool>> SavePatientIntakeAsync(PatientIntake patientIntake);
        Task<DataServiceResult<PatientIntake>> GetPatientIntakeAsync(string chartID);
        Task<DataServiceResult<string>> GetMedHistoryTemplateAsync();
        Task<DataServiceResult<string[]>> GetIntakeFormListAsync();
        Task<DataServiceResult<FacilityInfo[]>> GetFacilitiesAsync();
        Task<DataServiceResult<string[]>> GetSuperbillTemplatesAsync();
        /// <summary>
        /// Fetch and save both take a reasonCode and return a string alongside their main value.
        /// </summary>
        Task<DataServiceResult<Tuple<SuperbillTemplate, string>>> GetSuperbillTemplateAsync(string name, string reasonCode);
        Task<DataServiceResult<Tuple<bool, string>>> SaveSuperbillTemplateAsync(SuperbillTemplate template, string reasonCode, bool force);
        Task<DataServiceResult<bool>> DeleteSuperbillTemplateAsync(string name);
        Task<DataServiceResult<bool>> PostBillingAsync(BillingPost info);
        Task<DataServiceResult<string>> GetPatientIntakeFormAsync(string formName);
        Task<DataServiceResult<DiagnosisCode[]>> SearchDiagnosisCodeAsync(string codeOrDescription);
        Task<DataServiceResult<ProcedureCode[]>> SearchProcedureCodeAsync(string codeOrDescription);
        Task<DataServiceResult<MultiItem[]>> SearchMultiItemAsync(string codeOrDescription);
        Task<DataServiceResult<PatientInfo>> CreatePatientAsync(PatientInfo patientInfo);
        Task<DataServiceResult<PatientInfo[]>> SearchDuplicatePatientsAsync(PatientInfo patientInfo);
        Task<DataServiceResult<string>> GetHostVersionAsync(string apiKey);
        Task<DataServiceResult<HostInfo>> GetHostInfoAsync();
        /// <summary>
        /// Returns the key synchronously, while GetHostVersionAsync takes one as input.
        /// </summary>
        string GetApiKey();

        Task CloseAsync(string reason);

        Task<DataServiceResult<AppointmentReason[]>> GetAppointmentReasonsAsync();
        Task<DataServiceResult<int>> CreateAppointmentAsync(AppointmentInfo appt, string note);
        Task<DataServiceResult<int>> UpdateAppointmentAsync(AppointmentInfo appt, string note);
        Task<DataServiceResult<string>> DeleteAppointmentAsync(int appointmentId);
        Task<DataServiceResult<CaseInfo[]>> SearchCasesAsync(string chartId);
        Task<DataServiceResult<DiagnosisCode[]>> GetPatientDiagnosisCodesAsync(string id);
        Task<DataServiceResult<SuperbillSection>> GetMultiItemAsync(string id);
        Task<DataServiceResult<Tuple<AppointmentInfo, string>>> LockAppointmentAsync(string appointmentId);
        Task<DataServiceResult<string>> UnlockAppointmentAsync(string appointmentId);
    }
}
