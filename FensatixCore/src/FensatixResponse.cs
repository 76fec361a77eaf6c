/*
 * Wraps an outcome as a status flag plus a message, and offers two shared ready-made instances for
 * the plain success and failure cases.
 */
namespace Fensatix.Core
{
    public class FensatixResponse
    {
        private static readonly FensatixResponse success;
        private static readonly FensatixResponse failure;

        public bool Status { get; set; }
        public string Response { get; set; }

        public static FensatixResponse Success
        {
            get { return success; }
        }

        public static FensatixResponse Failure
        {
            get { return failure; }
        }

        /// <summary>
        /// Success and Failure are single shared objects with settable properties, so changing
        /// their Status or Response affects every later caller.
        /// </summary>
        static FensatixResponse()
        {
            success = new FensatixResponse(true, "Success");
            failure = new FensatixResponse(false, "Failed");
        }

        public FensatixResponse(bool Success, string Message)
        {
            this.Status = Success;
            this.Response = Message;
        }

        /// <summary>
        /// Formats as the flag then the message, e.g. "True: Success".
        /// </summary>
        public override string ToString()
        {
            return this.Status.ToString() + ": " + this.Response;
        }
    }
}
