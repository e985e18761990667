namespace Common.Controls.DependencyServices
{
    /// <summary>
    /// Dials a phone number on the device. An implementation reports a failure with
    /// MessagingCenter.Send&lt;IDialerService, string&gt;(this, "DisplayDialerError", message).
    /// </summary>
    public interface IDialerService
    {
        void Call(string number);
    }
}
