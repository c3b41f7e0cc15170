/*
 * Streams a remote file in 4096-byte chunks and reports progress to a callback after every read.
 * The finished bytes are delivered once, in the last callback. Both DownloadAsync overloads run
 * the same loop, and the second also hands a caller-chosen parameter to each callback. A
 * non-success HTTP status throws before any callback runs.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using xframe.Model;

namespace xframe.Services {
    public class DownloadHelper {
        /// <summary>
        /// Progress snapshot handed to the callback. Read and TotalRead describe the state before
        /// the current read, and Bytes is set only in the final snapshot and only if anything was
        /// received.
        /// </summary>
        public class Content {
            public double HeaderContentLength { get; set; }
            public double TotalRead { get; set; }
            public int Read { get; set; }
            public byte[] Bytes { get; set; }
            public Document Document { get; set; }
        }

        public static async Task DownloadAsync (Document document, Action<Content> callback) {
            using var httpClient = new HttpClient ();
            using var cancellationSource = new CancellationTokenSource ();
            // ResponseHeadersRead returns as soon as the headers arrive, so the body is read from
            // the stream below instead of being buffered first.
            using var response = await httpClient.GetAsync (document.RemoteFile, HttpCompletionOption.ResponseHeadersRead, cancellationSource.Token);

            if (!response.IsSuccessStatusCode)
                throw new Exception (string.Format ("The request returned with HTTP status code {0}", response.StatusCode));

            // A value of -1 marks a missing Content-Length, so callers cannot compute a percentage
            // in that case.
            var contentLength = response.Content.Headers.ContentLength.HasValue ? response.Content.Headers.ContentLength.Value : -1;

            using (var stream = await response.Content.ReadAsStreamAsync()) {
                long totalRead = 0L;
                var read = 0;
                var buffer = new byte [4096];
                var isMoreToRead = true;
                var memoryStream = new MemoryStream ();

                do {
                    cancellationSource.Token.ThrowIfCancellationRequested ();

                    // The snapshot is built before the read, so it carries the previous chunk's
                    // counts. With a 5000-byte body, the calls see Read/TotalRead of 0/0,
                    // 4096/4096 and 904/5000, and the third call also holds all 5000 bytes.
                    var content = new Content {
                        Document = document,
                        HeaderContentLength = contentLength,
                        Read = read,
                        TotalRead = totalRead
                    };

                    read = await stream.ReadAsync (buffer, 0, buffer.Length, cancellationSource.Token);
                    totalRead += read;

                    // A zero-byte read marks the end of the stream, so an empty body produces one
                    // callback with Bytes left null.
                    if (read == 0) {
                        isMoreToRead = false;

                        if (memoryStream.Length > 0) {
                            content.Bytes = memoryStream.ToArray ();
                        }
                    } else {
                        memoryStream.Write (buffer, 0, read);
                    }
                    callback.Invoke (content);
                } while (isMoreToRead);
            }
        }

        /// <summary>
        /// Runs the same loop as the overload above and passes parameter unchanged to every
        /// callback invocation.
        /// </summary>
        public static async Task DownloadAsync (Document document, Action<Content, object> callback, object parameter = null) {
            using var httpClient = new HttpClient ();
            using var cancellationSource = new CancellationTokenSource ();
            using var response = await httpClient.GetAsync (document.RemoteFile, HttpCompletionOption.ResponseHeadersRead, cancellationSource.Token);

            if (!response.IsSuccessStatusCode)
                throw new Exception (string.Format ("The request returned with HTTP status code {0}", response.StatusCode));

            var contentLength = response.Content.Headers.ContentLength.HasValue ? response.Content.Headers.ContentLength.Value : -1;

            using (var stream = await response.Content.ReadAsStreamAsync()) {
                long totalRead = 0L;
                var read = 0;
                var buffer = new byte [4096];
                var isMoreToRead = true;
                var memoryStream = new MemoryStream ();

                do {
                    cancellationSource.Token.ThrowIfCancellationRequested ();

                    var content = new Content {
                        Document = document,
                        HeaderContentLength = contentLength,
                        Read = read,
                        TotalRead = totalRead
                    };

                    read = await stream.ReadAsync (buffer, 0, buffer.Length, cancellationSource.Token);
                    totalRead += read;

                    if (read == 0) {
                        isMoreToRead = false;

                        if (memoryStream.Length > 0) {
                            content.Bytes = memoryStream.ToArray ();
                        }
                    } else {
                        memoryStream.Write (buffer, 0, read);
                    }
                    callback.Invoke (content, parameter);
                } while (isMoreToRead);
            }
        }
    }
}
