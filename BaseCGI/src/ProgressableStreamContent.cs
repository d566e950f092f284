/*
 * Sends a stream as an HTTP request body in 4096-byte chunks on a background task. After each
 * chunk it raises a progress event with a percentage, and before each write it checks a
 * cancellation token. The content stream belongs to this object: it is disposed when copying ends
 * and again when the content is disposed. The stream must support Length, because both the
 * progress figure and the reported length use it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BaseCGI
{
    internal class ProgressableStreamContent : HttpContent
    {
        private const int BUFFER_SIZE = 4096;
        private Stream _content;
        private CancellationToken _cancelToken;
        public delegate void ProgressChangedMethod(double progress);
        public event ProgressChangedMethod OnProgress;

        public ProgressableStreamContent(Stream content, CancellationToken token) : base()
        {
            _content = content;
            _cancelToken = token;
        }

        protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            return Task.Run(() =>
            {
                byte[] buffer = new byte[BUFFER_SIZE];
                long size = _content.Length;
                using (_content)
                {
                    int read;
                    Double totalSent = 0;
                    while ((read = _content.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // The token is checked after each read and before the write, so a
                        // cancelled upload throws OperationCanceledException without writing the
                        // chunk it just read.
                        _cancelToken.ThrowIfCancellationRequested();
                        stream.Write(buffer, 0, read);
                        totalSent += read;
                        // Progress is a percentage of the stream's length. For a 10000-byte
                        // stream, the first 4096-byte chunk reports 40.96.
                        if (OnProgress != null)
                            OnProgress(totalSent / _content.Length * 100);
                    }
                }
            }, _cancelToken);
        }

        /// <summary>
        /// Reports the stream length, so HttpClient can send a Content-Length header instead of
        /// using chunked encoding.
        /// </summary>
        protected override bool TryComputeLength(out long length)
        {
            if (_content != null)
            {
                length = _content.Length;
                return true;
            }

            length = 0;
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _content.Close();
                _content.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
