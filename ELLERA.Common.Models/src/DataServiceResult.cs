/*
 * The outcome of one call to the data service: either the value the server returned, or an error
 * code and message. Built locally from a reply; never serialised.
 */
namespace ELLERA.Common.Models
{
    public class DataServiceResult<T>
    {
        public DataServiceResult(T obj)
        {
            this.Object = obj;
        }

        public DataServiceResult(string errorCode, string errorMsg)
        {
            this.ErrorCode = errorCode;
            this.ErrorMsg = errorMsg;
            this.IsError = true;
        }

        public T Object { get; private set; }
        public bool IsError { get; private set; }
        public bool IsOK { get { return !this.IsError; } }
        public string ErrorCode { get; private set; }
        public string ErrorMsg { get; private set; }
    }
}
