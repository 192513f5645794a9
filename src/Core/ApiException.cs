using System;

namespace Telmelia.Lk.Api.Core
{
    /// <summary>
    /// A call that the service or the library refused.
    /// </summary>
    public class ApiException : Exception
    {
        #region Constructors

        public ApiException(string message) : base(message)
        {
        }

        #endregion
    }
}
