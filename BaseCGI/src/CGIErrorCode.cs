using System;

namespace BaseCGI
{
    /// <summary>
    /// Stored as Int64. SUCCESS is 0 and NETWORK_ERROR is the only negative code. UNDEFINED covers
    /// any other failure.
    /// </summary>
    public enum CGIErrorCode:Int64
    {
        /// <summary>
        /// Network connection error.
        /// </summary>
        NETWORK_ERROR = -1,
        /// <summary>
        /// CGI result OK.
        /// </summary>
        SUCCESS = 0,
        /// <summary>
        /// Http postasync error.
        /// </summary>
        HTTP_CLIENT_ERROR = 1,
        /// <summary>
        /// CGI result error.
        /// </summary>
        EMPTY_RESULT = 2,
        /// <summary>
        /// CGI timeout error.
        /// </summary>
        SESSION_TIMEOUT = 3,
        /// <summary>
        /// Login error.
        /// </summary>
        AUTHENTICATION_FAIL = 4,
        /// <summary>
        /// This account is disable.
        /// </summary>
        ACCOUNT_IS_DISABLED = 5,
        /// <summary>
        /// This account is expired. 
        /// </summary>
        ACCOUNT_IS_EXPIRED = 6,
        /// <summary>
        /// Login error tomuch. need verfiy
        /// </summary>
        NEED_VERIFY_CODE = 7,
        /// <summary>
        /// Other error.
        /// </summary>
        UNDEFINED = 8

    }

}
