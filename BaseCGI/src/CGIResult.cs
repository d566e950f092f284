/*
 * Wraps the outcome of one CGI call in a single result type, so callers only test ErrorCode
 * against SUCCESS. Each constructor handles one source: nothing yet, a JSON body, a thrown
 * exception or a failed HTTP response, and sets ErrorCode, Message and Information to match. For a
 * JSON body, the success flag decides SUCCESS. Otherwise the server's error_code is mapped by
 * ErrorCode_Converter and also kept raw in AdmErrorCode.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BaseCGI
{
    public class CGIResult
    {
        public dynamic JsonData { get; private set; }
        public CGIErrorCode ErrorCode { get; private set; }
        public int AdmErrorCode { get; private set; }
        public string Message { get; set; }
        public object Information { get; set; }
        public string JsonText { get; set; }
        public string RequestUrl { get; set; }

        public CGIResult()
        {
            JsonData = null;
            ErrorCode = CGIErrorCode.EMPTY_RESULT;
            // int.MinValue marks that no server error code was read.
            AdmErrorCode = int.MinValue;
            Message = null;
            Information = null;
            JsonText = "";
            RequestUrl = null;
        }

        public CGIResult(string strJson)
        {
            this.JsonText = strJson;
            AdmErrorCode = int.MinValue;
            try
            {
                // The top level must be a JSON object; anything else, or text that does not parse,
                // throws and lands as EMPTY_RESULT with the exception in Information.
                this.JsonData = JsonConvert.DeserializeObject<Dictionary<string, object>>(strJson);
            }
            catch (Exception e)
            {
                ErrorCode = CGIErrorCode.EMPTY_RESULT;
                this.Information = e;
                return;
            }

            // An empty body or the literal null gives no data.
            if (JsonData == null)
            {
                ErrorCode = CGIErrorCode.EMPTY_RESULT;
                return;
            }

            bool success = false;
            try
            {
                // A missing success key, or a value Convert cannot turn into a bool, throws; the
                // filtered catch below then reports SUCCESS.
                success = Convert.ToBoolean(JsonData["success"]);
            }
            catch (Exception) when (JsonData != null)
            {
                ErrorCode = CGIErrorCode.SUCCESS;
                Message = null;
                return;
            }
            catch (Exception)
            {
            }

            if (success)
            {
                ErrorCode = CGIErrorCode.SUCCESS;
                Message = null;
                return;
            }
            else
            {
                ErrorCode = CGIErrorCode.UNDEFINED;
                try
                {
                    // The three assignments run in order until one throws. With no error_code all
                    // three stay at UNDEFINED, MinValue and null; with a code but no error_msg,
                    // only Message stays null. A code not in the table, e.g. 1234, still gives
                    // UNDEFINED.
                    ErrorCode = ErrorCode_Converter(JsonData["error_code"]);
                    AdmErrorCode = (int)JsonData["error_code"];
                    Message = JsonData["error_msg"];
                }
                catch { }
            }
        }

        public CGIResult(Exception e)
        {
            JsonData = null;
            ErrorCode = CGIErrorCode.NETWORK_ERROR;
            Message = e.Message;
            Information = e;
            JsonText = "";
            AdmErrorCode = int.MinValue;
        }

        public CGIResult(System.Net.Http.HttpResponseMessage result)
        {
            JsonData = null;
            ErrorCode = CGIErrorCode.HTTP_CLIENT_ERROR;
            // e.g. a 404 gives "HTTP Client:404 NotFound": the number, then the HttpStatusCode
            // name.
            Message = string.Format("HTTP Client:{0} {1}", (int)result.StatusCode, result.StatusCode);
            Information = result;
            JsonText = "";
            AdmErrorCode = int.MinValue;
        }

        public CGIErrorCode ErrorCode_Converter(Int64 eCode)
        {
            // Known codes map to named errors; the table is rebuilt on every call.
            Dictionary<Int64, CGIErrorCode> dic = new Dictionary<Int64, CGIErrorCode>()
            {
                {5000,CGIErrorCode.SESSION_TIMEOUT },
                {5001,CGIErrorCode.AUTHENTICATION_FAIL },
                {5002,CGIErrorCode.ACCOUNT_IS_DISABLED },
                {5003,CGIErrorCode.ACCOUNT_IS_EXPIRED },
                {5034, CGIErrorCode.NEED_VERIFY_CODE }
            };

            if (dic.ContainsKey(eCode))
                return dic[eCode];

            return CGIErrorCode.UNDEFINED;
        }

    }
}
