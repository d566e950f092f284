/*
 * Wraps a CGI-style web service behind blocking calls: form-encoded POSTs, requests with any HTTP
 * method, chunked PUT uploads, and ranged or whole-file downloads. Each call returns a CGIResult
 * built from the response text, an HTTP response or an exception. Login and LoginByPassport post
 * credentials through Send_Request and store the returned session fields, and on a redirect to
 * another site they call themselves again there; Logout posts the stored SID back to WebSite. The
 * form-POST overloads share one cookie container, so cookies from login travel with later calls,
 * and each POST, chunked upload or download replaces a shared cancellation source that StopRequest
 * cancels. Progress reaches callers through four events, and HTTP failures of the form POSTs reach
 * ErrHandler with the name of the method that called Send_Request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace BaseCGI
{
    public class BaseCGI
    {
        /// <summary>
        /// Given to the HttpClientHandler of both form-POST overloads and also filled by hand from
        /// Set-Cookie headers, so session cookies set at login go out on later calls made on the
        /// same instance.
        /// </summary>
        private CookieContainer _cookieContainer = new CookieContainer();
        /// <summary>
        /// Each form POST, chunked upload and download disposes this source and creates a new one,
        /// and StopRequest cancels the current one. Send_UploadSmallFile_Request uses a local
        /// source instead, so StopRequest does not reach it.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource;
        /// <summary>
        /// The whole-file download sets this to false before it starts, and
        /// On_DownloadFileCompleted sets it to true. The download spins on it until the WebClient
        /// completion event fires on another thread.
        /// </summary>
        private bool _sendDownloadFileRequestCompleted;
        /// <summary>
        /// Holds the error from the last WebClient download completion, or null when that download
        /// finished without error.
        /// </summary>
        private Exception _sendDownloadFileRequestError;
        
        public delegate void ProgressChangeMethod(double progress);
        public delegate void ProgressInfoChangeMethod(ProgressInfo info);
        /// <summary>
        /// Receives the name of the method that called Send_Request, the request URL built as site
        /// + action + "&amp;" + parameters, and the failed result.
        /// </summary>
        public delegate void DelegateErrMethod(string methodName, string path, CGIResult ret);
        public DelegateErrMethod ErrHandler;

        public string WebSite { get; private set;} 
        public bool IsAdmin { get; private set;}
        public string SID { get; private set;}
        public string Passport { get; set;}
        /// <summary>
        /// Login and LoginByPassport set SID on success. A login that fails with an error other
        /// than HTTP_CLIENT_ERROR sets it back to null, and so does a successful Logout.
        /// </summary>
        public bool IsLogin { get { return null != this.SID; } }
        
        public string ServerName { get; private set; }
        public string Username { get; private set; }
        public string HostID { get; private set; }
        public string UserAgent { get; set; }

        public int UploadBandwidth { get; set; }
        public int DownloadBandwidth { get; set; }
        
        /// <summary>
        /// Raised with WebClient's ProgressPercentage (0 to 100) during the whole-file download.
        /// </summary>
        public event ProgressChangeMethod OnDownloadProgress;

        /// <summary>
        /// Raised from the multipart upload content of the first Send_Request overload with the
        /// value that ProgressableStreamContent reports.
        /// </summary>
        public event ProgressChangeMethod OnUploadProgress;

        /// <summary>
        /// Raised after each chunk written by the two chunked uploads. BytesSent holds that chunk's
        /// size, not the running total.
        /// </summary>
        public event ProgressInfoChangeMethod OnUploadFileProgress;

        /// <summary>
        /// Raised after each chunk written by the ranged download. BytesReceived holds that chunk's
        /// size, not the running total.
        /// </summary>
        public event ProgressInfoChangeMethod OnDownloadFileProgress;

        /// <summary>
        /// Sets process-wide ServicePointManager state, so it affects every WebRequest and
        /// WebClient in the process, not just this instance. Certificates are accepted only with no
        /// policy errors, the Expect: 100-continue handshake is turned off so bodies go out at
        /// once, and TLS 1.0 to 1.2 are allowed.
        /// </summary>
        public BaseCGI()
        {
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }
             
        /// <summary>
        /// Posts strParam as a form body. When uploadFile is given, it posts the file instead as
        /// one multipart part named "file"; strParam is then not sent but still appears in
        /// RequestUrl. A non-empty success body is parsed into the result. A failed status or an
        /// exception gives an error result and calls ErrHandler, and an exception after StopRequest
        /// gives an empty result with only the URL set.
        /// </summary>
        public CGIResult Send_Request(string strPath, string strAct, string strParam, FileStream uploadFile = null)
        {
            string sRet = null;

            // A fresh source for each call means a StopRequest made before this call does not
            // cancel it. The previous source is disposed first.
            if(_cancelTokenSource != null)
            {
                _cancelTokenSource.Dispose();
            }
            _cancelTokenSource = new CancellationTokenSource();
            CancellationToken token = _cancelTokenSource.Token;
            
            var handler = new HttpClientHandler();
            handler.CookieContainer = _cookieContainer;
            // Redirects are not followed, so a 3xx comes back as a failed status; Login and
            // LoginByPassport read its Location header themselves.
            handler.AllowAutoRedirect = false;

            using (var client = new HttpClient(handler))
            {
                HttpContent content;
                client.BaseAddress = new Uri(strPath);
                // This 15-second limit covers the whole request, including any upload body.
                // Running past it throws, and the catch turns that into an error result unless
                // StopRequest was called.
                client.Timeout = new TimeSpan(0, 0, 15);

                if (null != UserAgent)
                {
                    client.DefaultRequestHeaders.Add("User-Agent", UserAgent);
                }

                if (null != uploadFile)
                {
                    // The cancellation token is handed to the upload content; PostAsync itself is
                    // called without it.
                    var fileContent = new ProgressableStreamContent(uploadFile, token);

                    // Each UTF-8 byte of the file name becomes one char from 0 to 255; for
                    // example, "é" (bytes C3 A9) becomes the two chars U+00C3 and U+00A9.
                    // Path.GetFileName drops the directory part.
                    string filename = "";
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(Path.GetFileName(uploadFile.Name));
                    foreach (byte c in bytes)
                    {
                        filename += (char)c;
                    }
                    // Added without validation so the chars built above are accepted as they
                    // stand.
                    fileContent.Headers.TryAddWithoutValidation("Content-Disposition", "form-data; name=\"file\"; filename=\"" + filename + "\"");

                    fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                    fileContent.OnProgress += new ProgressableStreamContent.ProgressChangedMethod(On_Upload_Progress);

                    // The boundary is a fixed prefix plus the current tick count in hex, so it
                    // differs between calls made at different ticks.
                    string boundary = "----DaltaniaCGI" + DateTime.Now.Ticks.ToString("x");

                    var multipartContent = new MultipartFormDataContent(boundary);
                    // MultipartFormDataContent's default Content-Type puts the boundary in quotes;
                    // this replaces it with an unquoted one.
                    multipartContent.Headers.Remove("Content-Type");
                    multipartContent.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);
                    multipartContent.Add(fileContent);

                    content = multipartContent;
                }
                else
                {
                    // strParam must already be URL-encoded; Login escapes its values with
                    // Uri.EscapeDataString before building it.
                    content = new StringContent(strParam, Encoding.UTF8, "application/x-www-form-urlencoded");
                }
                try
                {
                    // .Result blocks the calling thread until the response arrives, and a failure
                    // surfaces as an AggregateException that the catch unwraps.
                    HttpResponseMessage result = client.PostAsync(strAct, content).Result;

                    IEnumerable<string> cookies;
                    // Each Set-Cookie header is also stored against the final request URI, on top
                    // of what the handler records.
                    if (result.Headers.TryGetValues("set-cookie", out cookies))
                    {
                        foreach (string cookie in cookies)
                        {
                            _cookieContainer.SetCookies(result.RequestMessage.RequestUri, cookie);
                        }
                    }

                    if (result.IsSuccessStatusCode)
                    {
                        var task = result.Content.ReadAsByteArrayAsync();
                        byte[] byteArray = task.Result;
                        sRet = Encoding.UTF8.GetString(byteArray, 0, byteArray.Length);
                    }
                    else
                    {
                        // The result keeps the response; Login casts Information back to
                        // HttpResponseMessage to read the status code and Location header.
                        CGIResult err = new CGIResult(result);
                        // ErrHandler runs before RequestUrl is set on err, so the handler sees the
                        // URL only through its path argument.
                        Error_Invoke(string.Format("{0}{1}&{2}", strPath, strAct, strParam), err);
                        err.RequestUrl = string.Format("{0}{1}&{2}", strPath, strAct, strParam);
                        return err;
                    }
                }
                catch (System.Exception e)
                {
                    // If StopRequest cancelled this call, any exception becomes an empty result
                    // with only RequestUrl set, and ErrHandler is not called.
                    if(_cancelTokenSource.IsCancellationRequested)
                    {
                        return new CGIResult { RequestUrl = string.Format("{0}{1}&{2}", strPath, strAct, strParam) };
                    }

                    // Walks to the innermost exception so the result describes the root cause. For
                    // example, AggregateException, then HttpRequestException, then WebException
                    // yields the WebException.
                    Exception tEx = e;
                    while (e != null)
                    {
                        tEx = e;
                        e = e.InnerException;
                    }
                    CGIResult err = new CGIResult(tEx);

                    err.RequestUrl = string.Format("{0}{1}&{2}", strPath, strAct, strParam);
                    Error_Invoke(string.Format("{0}{1}&{2}", strPath, strAct, strParam), err);
                    return err;
                }

                // An empty success body is not parsed. The result instead carries the request URL
                // as its Message.
                if (sRet == "")
                {
                    return new CGIResult { Message = strPath + strAct + "&" + strParam, RequestUrl = string.Format("{0}{1}&{2}", strPath, strAct, strParam) };
                }

            }
            handler.Dispose();
            // A non-empty body goes to CGIResult to be parsed; Login reads sid, hostname and the
            // other fields from the JsonData this produces.
            return new CGIResult(sRet) { RequestUrl = string.Format("{0}{1}&{2}", strPath, strAct, strParam) };
        }

        /// <summary>
        /// Sends a request with any HTTP method to a full URL, with optional content, and adds an
        /// Authorization header with scheme "Token" unless strAuthorization is "". It uses no
        /// shared cookies, no cancellation source, no ErrHandler and no RequestUrl. Its default
        /// handler follows redirects, and HttpClient's default timeout applies.
        /// </summary>
        public CGIResult Send_Request(string httpMethod, string strPath, HttpContent content, string strAuthorization)
        {
            // Sets the same process-wide settings as the constructor again before each call.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
            ServicePointManager.Expect100Continue = false;

            string sRet = null;

            using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
            {
                HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(httpMethod), new Uri(strPath));
                msg.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded"));

                if (content != null)
                {
                    msg.Content = content;
                }
                if (strAuthorization != "")
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", strAuthorization);
                }

                try
                {
                    HttpResponseMessage response = client.SendAsync(msg).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        var task = response.Content.ReadAsByteArrayAsync();
                        byte[] byteArray = task.Result;
                        sRet = Encoding.UTF8.GetString(byteArray, 0, byteArray.Length);
                    }
                    else
                    {
                        CGIResult err = new CGIResult(response);
                        return err;
                    }
                }
                catch (Exception e)
                {
                    // Same innermost-exception walk as the form POST, but the result goes straight
                    // back with no handler call.
                    Exception tEx = e;
                    while (e != null)
                    {
                        tEx = e;
                        e = e.InnerException;
                    }
                    CGIResult err = new CGIResult(tEx);
                    return err;
                }
                // An empty success body gives a default result.
                if (sRet == "")
                {
                    CGIResult ret = new CGIResult();
                    return ret;
                }
            }
            return new CGIResult(sRet);
        }

        /// <summary>
        /// The same form POST as the first overload, without the upload path. It takes a timeout
        /// chosen by the caller, and its default handler follows redirects, so a login redirect
        /// does not come back as a 3xx here.
        /// </summary>
        public CGIResult Send_Request(string strPath, string strAct, string strParam, int timeout)
        {
            string sRet = null;

            if (_cancelTokenSource != null)
            {
                _cancelTokenSource.Dispose();
            }
            _cancelTokenSource = new CancellationTokenSource();
            CancellationToken token = _cancelTokenSource.Token;

            var handler = new HttpClientHandler();
            handler.CookieContainer = _cookieContainer;

            using (var client = new HttpClient(handler))
            {
                client.BaseAddress = new Uri(strPath);
                
                // timeout is in whole seconds; for example, 30 gives 00:00:30. A value of 0 or -1
                // keeps HttpClient's default of 100 seconds. Any other value is used as given, so
                // another negative value makes the Timeout setter throw before the try.
                if(timeout != 0 && timeout != -1)
                    client.Timeout = new TimeSpan(0, 0, timeout);

                if (null != UserAgent)
                {
                    client.DefaultRequestHeaders.Add("User-Agent", UserAgent);
                }
                
                HttpContent content = new StringContent(strParam, Encoding.UTF8, "application/x-www-form-urlencoded");

                try
                {
                    // From here on, the handling of cookies, status, cancellation and errors
                    // matches the first overload.
                    HttpResponseMessage result = client.PostAsync(strAct, content).Result;

                    IEnumerable<string> cookies;
                    if (result.Headers.TryGetValues("set-cookie", out cookies))
                    {
                        foreach (string cookie in cookies)
                        {
                            _cookieContainer.SetCookies(result.RequestMessage.RequestUri, cookie);
                        }
                    }

                    if (result.IsSuccessStatusCode)
                    {
                        var task = result.Content.ReadAsByteArrayAsync();
                        byte[] byteArray = task.Result;
                        sRet = Encoding.UTF8.GetString(byteArray, 0, byteArray.Length);
                    }
                    else
                    {
                        CGIResult err = new CGIResult(result);
                        Error_Invoke(string.Format("{0}{1}&{2}", strPath, strAct, strParam), err);
                        err.RequestUrl = string.Format("{0}{1}&{2}", strPath, strAct, strParam);
                        return err;
                    }
                }
                catch (System.Exception e)
                {
                    if (_cancelTokenSource.IsCancellationRequested)
                    {
                        return new CGIResult { RequestUrl = string.Format("{0}{1}&{2}", strPath, strAct, strParam) };
                    }

                    Exception tEx = e;
                    while (e != null)
                    {
                        tEx = e;
                        e = e.InnerException;
                    }
                    CGIResult err = new CGIResult(tEx);

                    err.RequestUrl = string.Format("{0}{1}&{2}", strPath, strAct, strParam);
                    Error_Invoke(string.Format("{0}{1}&{2}", strPath, strAct, strParam), err);
                    return err;
                }

                if (sRet == "")
                {
                    return new CGIResult { Message = strPath + strAct + "&" + strParam, RequestUrl = string.Format("{0}{1}&{2}", strPath, strAct, strParam) };
                }

            }
            handler.Dispose();
            return new CGIResult(sRet) { RequestUrl = string.Format("{0}{1}&{2}", strPath, strAct, strParam) };
        }

        /// <summary>
        /// Sends bufferSize bytes of the file at filePath, starting at offset, as the body of one
        /// PUT to strPath + strRequest, reading at most 1 MB at a time. It returns the parsed
        /// response body. At end of file or after StopRequest the loop stops early and the write
        /// stream is closed as usual. Exceptions come back as an error result without calling
        /// ErrHandler.
        /// </summary>
        public CGIResult Send_UploadFile_Request(string strPath, string strRequest, string filePath, long offset, int bufferSize)
        {
            InitCancelTokenSource();
            string res = "";
            
            // client.Response is read only after the write stream has been closed, once the PUT
            // has completed.
            using (WebClientWithResponse client = new WebClientWithResponse())
            {
                string address = strPath + strRequest;
                
                ProgressInfo pInfo = new ProgressInfo();
                pInfo.WebPath = address;
                pInfo.LocalPath = filePath;
                

                try
                {
                    // http://stackoverflow.com/questions/7286573/file-upload-exact-percentage-using-webclient
                    // Stream the data in rather than loading it all into memory
                    using (Stream writeStream = client.OpenWrite(address, "PUT"))
                    {
                        // The chunk size is bufferSize capped at 1 MB. For example, bufferSize
                        // 4,194,304 gives 1,048,576-byte reads, and bufferSize 300,000 gives a
                        // single 300,000-byte buffer.
                        int limitSize = 1024 * 1024; // 1 MB
                        int bufferLimit = limitSize > bufferSize ? bufferSize : limitSize;

                        // FileShare.ReadWrite lets other code keep the file open for writing while
                        // it is read here.
                        using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, bufferLimit, FileOptions.SequentialScan))
                        {
                            byte[] buffer = new byte[bufferLimit];
                            int currentCount = 0;
                            int allSend = 0;

                            // Progress is measured against the requested count, not the file
                            // length, so a file that ends early never reaches the total.
                            pInfo.AllBytesToSend = bufferSize;

                            fileStream.Seek(offset, SeekOrigin.Begin);

                            while (allSend < bufferSize)
                            {
                                if (_cancelTokenSource.IsCancellationRequested)
                                {
                                    break;
                                }

                                // Each read asks for no more than what remains of bufferSize, so
                                // only the last read is short. For example, bufferSize 2,500,000
                                // gives reads of 1,048,576, 1,048,576 and 402,848 bytes.
                                if ((currentCount = fileStream.Read(buffer, 0, Math.Min(buffer.Length, bufferSize - allSend))) <= 0)
                                {
                                    break;
                                }

                                writeStream.Write(buffer, 0, currentCount);

                                pInfo.BytesSent = currentCount;
                                allSend += currentCount;
                                
                                if (OnUploadFileProgress != null)
                                    OnUploadFileProgress(pInfo);
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    CGIResult err = new CGIResult(e);
                    return err;
                }

                byte[] result = client.Response;
                res = Encoding.UTF8.GetString(result, 0, result.Length);
                
            }

            // An empty response body gives a result whose Message is the upload address.
            if (res == "")
            {
                return new CGIResult { Message = strPath + strRequest };
            }
            return new CGIResult(res);
        }

        /// <summary>
        /// Works like Send_UploadFile_Request, but reads from the caller's already open stream at
        /// its current position, with no seek. The caller owns that stream and positions it;
        /// filePath only fills LocalPath in the progress info.
        /// </summary>
        public CGIResult Send_UploadFile_Request2(string strPath, string strRequest, FileStream fileStream, string filePath, long offset, int bufferSize)
        {
            InitCancelTokenSource();
            string res = "";

            using (WebClientWithResponse client = new WebClientWithResponse())
            {
                string address = strPath + strRequest;

                ProgressInfo pInfo = new ProgressInfo();
                pInfo.WebPath = address;
                pInfo.LocalPath = filePath;


                try
                {
                    // http://stackoverflow.com/questions/7286573/file-upload-exact-percentage-using-webclient
                    // Stream the data in rather than loading it all into memory
                    using (Stream writeStream = client.OpenWrite(address, "PUT"))
                    {
                        int limitSize = 1024 * 1024; // 1 MB
                        int bufferLimit = limitSize > bufferSize ? bufferSize : limitSize;

                            byte[] buffer = new byte[bufferLimit];
                            int currentCount = 0;
                            int allSend = 0;

                            pInfo.AllBytesToSend = bufferSize;

                            while (allSend < bufferSize)
                            {
                                if (_cancelTokenSource.IsCancellationRequested)
                                {
                                    break;
                                }

                                if ((currentCount = fileStream.Read(buffer, 0, Math.Min(buffer.Length, bufferSize - allSend))) <= 0)
                                {
                                    break;
                                }

                                writeStream.Write(buffer, 0, currentCount);

                                pInfo.BytesSent = currentCount;
                                allSend += currentCount;

                                if (OnUploadFileProgress != null)
                                    OnUploadFileProgress(pInfo);
                            }
                    }
                }
                catch (System.Exception e)
                {
                    CGIResult err = new CGIResult(e);
                    return err;
                }

                byte[] result = client.Response;
                res = Encoding.UTF8.GetString(result, 0, result.Length);

            }

            if (res == "")
            {
                return new CGIResult { Message = strPath + strRequest };
            }
            return new CGIResult(res);
        }

        /// <summary>
        /// PUTs a whole file to a full URL, putting header in a custom request header. The
        /// cancellation source is local, so StopRequest cannot stop this call. A failed status is
        /// not treated as an error: it leaves res empty and gives the same Message-and-URL result
        /// as an empty body. Exceptions come back as an error result.
        /// </summary>
        public CGIResult Send_UploadSmallFile_Request(string strPath, string header, string fileName)
        {
            string res = "";

            CancellationTokenSource cts = new CancellationTokenSource();
            CancellationToken ct = cts.Token;

            try
            {
                HttpContent content = new StreamContent(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));

                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.TryAddWithoutValidation("datasync-server-api", header);

                    HttpResponseMessage result = client.PutAsync(strPath, content, ct).Result;
                    if (result.IsSuccessStatusCode)
                    {
                        var task = result.Content.ReadAsByteArrayAsync();
                        byte[] byteArray = task.Result;
                        res = Encoding.UTF8.GetString(byteArray, 0, byteArray.Length);
                    }
                }
            }
            catch (System.Exception e)
            {
                CGIResult err = new CGIResult(e);
                return err;
            }

            if (res == "")
            {
                return new CGIResult { Message = strPath, RequestUrl = strPath };
            }
            return new CGIResult(res) { RequestUrl = strPath };
        }

        /// <summary>
        /// Uses the caller's HttpClient and stream, which stay the caller's to dispose. Exceptions
        /// are not caught here. A failed status leaves the body null when it is passed to
        /// CGIResult.
        /// </summary>
        public CGIResult Send_UploadSmallFile_Request(string strPath, HttpClient client, FileStream uploadFile)
        {
            string sRet = null;
            HttpContent content = new StreamContent(uploadFile);

            HttpResponseMessage result = client.PutAsync(strPath, content).Result;
            if (result.IsSuccessStatusCode)
            {
                var task = result.Content.ReadAsByteArrayAsync();
                byte[] byteArray = task.Result;
                sRet = Encoding.UTF8.GetString(byteArray, 0, byteArray.Length);
            }
            return new CGIResult(sRet) { RequestUrl = strPath };
        }

        /// <summary>
        /// Fetches bytes offset to offset + bufferSize - 1 with a Range request and writes them
        /// into filePath at the same offset, so a file can be filled chunk by chunk. Exceptions are
        /// rethrown rather than turned into a result, including any from GetResponse, which runs
        /// before the try. Once the loop ends, also after a cancel or a short body, the result is a
        /// success.
        /// </summary>
        public CGIResult Send_DownloadFile_Request(string strPath, string strRequest, string filePath, long offset, int bufferSize)
        {
            InitCancelTokenSource();
            CGIResult res = new CGIResult();

            string address = strPath + strRequest;

            ProgressInfo pInfo = new ProgressInfo();
            pInfo.WebPath = address;
            pInfo.LocalPath = filePath;

            var httpWebRequest = (HttpWebRequest)WebRequest.Create(address);

            // Range is inclusive at both ends. For example, offset 1,048,576 with bufferSize
            // 1,048,576 requests bytes 1048576-2097151.
            httpWebRequest.AddRange(offset, offset + bufferSize - 1);

            var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            
            var stream = httpWebResponse.GetResponseStream();

            try
            {
                // OpenOrCreate keeps the existing contents, so chunks written by earlier calls
                // stay in place around this one.
                using (var fileStream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
                {
                    int limitSize = 1024 * 1024; // 1 MB
                    int bufferLimit = limitSize > bufferSize ? bufferSize : limitSize;

                    byte[] buffer = new byte[bufferLimit];
                    int allReceiv = 0;

                    pInfo.AllBytesToReceive = bufferSize;
                    fileStream.Seek(offset, SeekOrigin.Begin);

                    while (allReceiv < bufferSize)
                    {
                        if (_cancelTokenSource.IsCancellationRequested)
                        {
                            break;
                        }

                        int currentCount = 0;
                        // Each read fills as much of the buffer as the stream gives, with no cap
                        // at what remains; the Range header is what limits the body to bufferSize
                        // bytes.
                        if ((currentCount = stream.Read(buffer, 0, buffer.Length)) <= 0)
                        {
                            break;
                        }

                        fileStream.Write(buffer, 0, currentCount);

                        pInfo.BytesReceived = currentCount;
                        allReceiv += currentCount;

                        if (OnDownloadFileProgress != null)
                            OnDownloadFileProgress(pInfo);
                    }

                    stream.Flush();
                    // A fixed success JSON is passed to CGIResult so the caller gets the same
                    // result shape as a server reply.
                    res = new CGIResult("{\"success\":true}");
                }

            }
            catch (System.Exception e)
            {
                // Closes the response before rethrowing so the connection is released on failure.
                stream.Close();
                httpWebResponse.Close();
                throw e;
            }

            stream.Close();
            httpWebResponse.Close();

            return res;
        }

        /// <summary>
        /// Downloads a whole file with WebClient and blocks until its completion event fires,
        /// passing percent progress on to OnDownloadProgress. The result is built from the
        /// completion error if there is one; otherwise it is a default result. The cancellation
        /// source is replaced here but not checked.
        /// </summary>
        public CGIResult Send_DownloadFile_Request(string strPath, string strRequest, string downloadFile)
        {
            InitCancelTokenSource();

            _sendDownloadFileRequestCompleted = false;

            CGIResult ret = new CGIResult();

            using (WebClient client = new WebClient())
            {
                client.DownloadProgressChanged += On_DownloadProgressChanged;
                client.DownloadFileCompleted += On_DownloadFileCompleted;

                string address = strPath + strRequest;
                Uri uri = new Uri(address);

                // DownloadFileAsync is started on a pool thread, and its completion event sets the
                // flag that the spin below waits on.
                Task.Factory.StartNew(() =>
                {
                    client.DownloadFileAsync(uri, downloadFile);
                });

                // Waits with no timeout until On_DownloadFileCompleted sets the flag; the flag is
                // the only signal between the two threads.
                System.Threading.SpinWait.SpinUntil(() => _sendDownloadFileRequestCompleted);
            }

            // The same completion that set the flag set this error, so it belongs to this
            // download.
            if (_sendDownloadFileRequestError != null)
            {
                ret = new CGIResult(_sendDownloadFileRequestError);
            }

            return ret;
        }

        /// <summary>
        /// Posts the escaped account and password to the login action and, on success, stores the
        /// site, session id, admin flag, host name and the optional account, host id and passport.
        /// On a 3xx whose Location points to another scheme, host or port, it logs in again there.
        /// Other failures clear SID and IsAdmin, while an HTTP error with no usable redirect leaves
        /// the previous session fields untouched. Returns the CGIErrorCode as a long.
        /// </summary>
        public long Login(string strSite, string strUser, string strPwd, bool twoStepAuth = false, string strCode = "", bool isStay = false)
        {
            string strAct = "/portal/apis/login.cgi?act=login";
            // The flags go out as "True" or "False" from bool.ToString(); LoginByPassport
            // lower-cases its flag instead.
            string strParam = string.Format("account={0}&password={1}&two-step-auth={2}&stay={3}", Uri.EscapeDataString(strUser), Uri.EscapeDataString(strPwd), twoStepAuth.ToString(), isStay.ToString());

            // The verification code is appended only when two-step auth is on and the code is not
            // empty, and it is not escaped.
            if (twoStepAuth == true && strCode != "")
                strParam = strParam + string.Format("&verifycode={0}", strCode);


            CGIResult ret = Send_Request(strSite, strAct, strParam);

            if (CGIErrorCode.SUCCESS == ret.ErrorCode)
            {
                WebSite = strSite;
                // sid, isAdminGroup and hostname are indexed directly. account, hostid and
                // passport go through TryGetValue and fall back to the given user name or to "".
                SID = ret.JsonData["sid"];
                IsAdmin = Convert.ToBoolean(ret.JsonData["isAdminGroup"]);
                ServerName = ret.JsonData["hostname"];
                Username = Convert.ToString(TryGetValue(ret.JsonData, "account", strUser));
                HostID = Convert.ToString(TryGetValue(ret.JsonData, "hostid", ""));
                Passport = Convert.ToString(TryGetValue(ret.JsonData, "passport", ""));
            }
            else if (ret.ErrorCode == CGIErrorCode.HTTP_CLIENT_ERROR)
            {
                HttpResponseMessage response = ret.Information as HttpResponseMessage;                
                if (response != null)
                {
                    int iStatusCode = (int)response.StatusCode;
                    if (iStatusCode >= 300 && iStatusCode <= 399)
                    {
                        // Recursion stops once a Location is on the same site, because
                        // Get_Redirect_Site then returns null and the error code is returned.
                        string strUrl = Get_Redirect_Site(strSite, response.Headers.Location);
                        if (strUrl != null)
                            return Login(strUrl, strUser, strPwd, twoStepAuth, strCode, isStay);
                    }
                }
            } else
            {
                SID = null;
                IsAdmin = false;
            }

            return (long)ret.ErrorCode;
        }

        /// <summary>
        /// The same flow as Login, but authenticates with a previously issued passport instead of a
        /// password, and stores that passport on success.
        /// </summary>
        public long LoginByPassport(string strSite, string strUser, string passport)
        {
            string strAct = "/portal/apis/login.cgi?act=login";
            bool twoStepAuth = false;
            // Unlike Login, the flag is sent lower-case ("false") and there is no stay or
            // verification-code field.
            string strParam = string.Format("account={0}&passport={1}&two-step-auth={2}", Uri.EscapeDataString(strUser), Uri.EscapeDataString(passport), twoStepAuth.ToString().ToLower());

            CGIResult ret = Send_Request(strSite, strAct, strParam);

            if (CGIErrorCode.SUCCESS == ret.ErrorCode)
            {
                WebSite = strSite;
                SID = ret.JsonData["sid"];
                IsAdmin = Convert.ToBoolean(ret.JsonData["isAdminGroup"]);
                ServerName = ret.JsonData["hostname"];
                Username = Convert.ToString(TryGetValue(ret.JsonData, "account", strUser));
                HostID = Convert.ToString(TryGetValue(ret.JsonData, "hostid", ""));
                Passport = passport;
            }
            else if (ret.ErrorCode == CGIErrorCode.HTTP_CLIENT_ERROR)
            {
                HttpResponseMessage response = ret.Information as HttpResponseMessage;
                if (response != null)
                {
                    int iStatusCode = (int)response.StatusCode;

                    if(iStatusCode >= 300 && iStatusCode <= 399)
                    {
                        string strUrl = Get_Redirect_Site(strSite, response.Headers.Location);
                        if (strUrl != null)
                            return LoginByPassport(strUrl, strUser, passport);
                    }
                    
                }
            }
            else
            {
                SID = null;
                IsAdmin = false;
            }

            return (long)ret.ErrorCode;
        }

        /// <summary>
        /// Returns -1 without sending anything when no session is stored. Otherwise it posts the
        /// SID to WebSite, the site of the last successful login, and clears SID only when the
        /// server reports success.
        /// </summary>
        public long Logout()
        {
            string strAct = "/portal/apis/login.cgi?act=logout";
            string strParam = string.Format("sid={0}", SID);

            if (SID == null)
            {
                return -1;
            }
            

            CGIResult ret = Send_Request(WebSite, strAct, strParam);
            if (CGIErrorCode.SUCCESS == ret.ErrorCode)
            {
                SID = null;
            }

            return (long)ret.ErrorCode;
        }
        
        /// <summary>
        /// Indexes a dynamic JSON object by key. A null value, or any exception the lookup throws,
        /// gives defaultValue instead.
        /// </summary>
        public object TryGetValue(dynamic jsonData, string key, object defaultValue = null)
        {
            object v = null;

            try
            {
                v = jsonData[key];

                if (v == null)
                {
                    v = defaultValue;
                }
            }
            catch(Exception)
            {
                return defaultValue;
            }

            return v;
        }

        /// <summary>
        /// Cancels the source created by the most recent form POST, chunked upload or download. The
        /// form POSTs check it only after an exception, while the chunked loops check it before
        /// each chunk.
        /// </summary>
        public void StopRequest()
        {
            if(_cancelTokenSource != null)
            {
                _cancelTokenSource.Cancel();
            }
        }
        
        // Remote Certificate Validation Callback: only a certificate that the system trusts for the host
        bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        // The site a log-in redirect points to: a relative location is taken against this site, and a
        // redirect to this same site gives null, so it is not followed.
        private static string Get_Redirect_Site(string strSite, Uri location)
        {
            Uri site = new Uri(strSite);
            Uri target = new Uri(site, location);
            if (Uri.Compare(target, site, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0)
                return null;
            return target.Scheme + "://" + target.Authority;
        }

        // Get Caller's Method Name
        [MethodImpl(MethodImplOptions.NoInlining)]
        private String GetRequestMethod()
        {
            StackTrace st = new StackTrace();
            StackFrame sf = st.GetFrame(2);

            return sf.GetMethod().Name;
        }

        /// <summary>
        /// The same fresh-source step the form POSTs do inline, used by the upload and download
        /// methods.
        /// </summary>
        private void InitCancelTokenSource()
        {
            if(_cancelTokenSource != null)
            {
                _cancelTokenSource.Dispose();
            }
            _cancelTokenSource = new CancellationTokenSource();
        }

        private void Err_DBPrint(string methodName, string path, CGIResult errRet)
        {
        }

        /// <summary>
        /// Frame 0 is this method, frame 1 the Send_Request overload, and frame 2 its caller, such
        /// as Login. That caller's name goes to ErrHandler, or to Err_DBPrint when no handler is
        /// set.
        /// </summary>
        private void Error_Invoke(string path, CGIResult ret)
        {
            //Sender is the method where exception thrown from
            StackTrace st = new StackTrace(false);
            StackFrame sf = st.GetFrames()[2];
            
            if (ErrHandler != null)
            {
                ErrHandler(sf.GetMethod().Name, path, ret);
            }
            else
            {
                Err_DBPrint(sf.GetMethod().Name, path, ret);
            }
        }

        /// <summary>
        /// Forwards progress from the multipart upload content to OnUploadProgress subscribers, if
        /// any.
        /// </summary>
        private void On_Upload_Progress(double progress)
        {
            if(OnUploadProgress != null)
            {
                OnUploadProgress(progress);
            }
        }

        /// <summary>
        /// Passes WebClient's integer percentage on as a double.
        /// </summary>
        private void On_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if(OnDownloadProgress != null)
            {
                OnDownloadProgress(e.ProgressPercentage);
            }
        }

        /// <summary>
        /// Runs when WebClient finishes. The error is stored first, and then the flag releases the
        /// waiting download call.
        /// </summary>
        private void On_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            _sendDownloadFileRequestError = e.Error;
            _sendDownloadFileRequestCompleted = true;
        }
    }
}
