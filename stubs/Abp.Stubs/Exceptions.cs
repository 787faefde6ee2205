// Stand-in for the exceptions of Volo.Abp.Authorization, Volo.Abp.Validation and Volo.Abp.Http.Client (not served here).
using System.ComponentModel.DataAnnotations;

namespace Volo.Abp.Authorization
{
    public class AbpAuthorizationException : AbpException
    {
        public AbpAuthorizationException(string? message = null, Exception? innerException = null)
            : base(message, innerException)
        {
        }
    }
}

namespace Volo.Abp.Validation
{
    public class AbpValidationException : AbpException
    {
        public IList<ValidationResult> ValidationErrors { get; }

        public AbpValidationException(string message, IList<ValidationResult> validationErrors)
            : base(message)
        {
            ValidationErrors = validationErrors;
        }
    }
}

namespace Volo.Abp.Http.Client
{
    /// <summary>
    /// ABP's RemoteServiceErrorInfo also carries details, data and validation errors; this stub
    /// keeps only Code and Message.
    /// </summary>
    public class RemoteServiceErrorInfo
    {
        public string? Code { get; set; }

        public string? Message { get; set; }
    }

    public class AbpRemoteCallException : AbpException
    {
        public int HttpStatusCode { get; set; }

        public RemoteServiceErrorInfo? Error { get; set; }

        public AbpRemoteCallException(RemoteServiceErrorInfo? error, Exception? innerException = null)
            : base(error?.Message, innerException)
        {
            Error = error;
        }
    }
}
