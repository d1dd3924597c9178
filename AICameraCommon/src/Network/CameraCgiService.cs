/*
 * Sends CGI requests over HTTP and turns each outcome into a CgiResponse. Every public method ends
 * in Request, which tries the request's accounts one after another. The synchronous overload uses
 * the 5-second default and the request's format is ignored in favour of the one passed in. The
 * Task overload runs on the thread pool with the caller's timeout, and the two bulk methods start
 * one such task per request. Each response carries the request's Guid and Ip and the request
 * itself. ConnectionTestResult folds the detailed error into the four outcomes the config page
 * shows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace AICameraCommon.Network
{
    /// <summary>
    /// Sends CGI URLs to cameras over HTTP. Each account of the request is tried in order until one
    /// is not refused with 401.
    /// </summary>
    public class CameraCgiService
    {
        /// <summary>
        /// Used by the synchronous overload and by GetCgiStringBulk; it applies to the connection
        /// and to each read.
        /// </summary>
        private const int DefaultTimeoutMs = 5000;

        public CgiResponse GetCgiString(CgiRequest cgiRequest, CancellationToken ct, ContentsFormat contentsFormat)
        {
            return Request(cgiRequest, ct, DefaultTimeoutMs, contentsFormat);
        }

        public Task<CgiResponse> GetCgiString(CgiRequest cgiRequest, CancellationToken ct, int timeoutMs)
        {
            return Task.Run(() => Request(cgiRequest, ct, timeoutMs, cgiRequest.ContentsFormat));
        }

        /// <summary>
        /// Sends every request at once and calls back once per request as each answer arrives.
        /// </summary>
        public Task GetCgiStringBulk(List<CgiRequest> cgiRequestList, Action<CgiResponse, CancellationToken> onResponse, CancellationToken ct)
        {
            // onResponse runs on thread-pool threads, possibly several at once, so it must
            // tolerate concurrent calls.
            return Task.WhenAll(cgiRequestList.Select(cgiRequest => Task.Run(() =>
                onResponse(Request(cgiRequest, ct, DefaultTimeoutMs, cgiRequest.ContentsFormat), ct))));
        }

        public async Task<List<CgiResponse>> GetCgiStringListBulk(List<CgiRequest> cgiRequestList, CancellationToken ct, int timeoutMs)
        {
            // Task.WhenAll keeps the order of the input, so the list lines up with cgiRequestList
            // even though answers arrive in any order.
            var responses = await Task.WhenAll(cgiRequestList.Select(cgiRequest => GetCgiString(cgiRequest, ct, timeoutMs)));
            return responses.ToList();
        }

        private static CgiResponse Request(CgiRequest cgiRequest, CancellationToken ct, int timeoutMs, ContentsFormat contentsFormat)
        {
            // Starts as Unauthorized: with no accounts, or when every account gets 401, the loop
            // ends and this status is returned.
            var response = new CgiResponse
            {
                Guid = cgiRequest.Guid,
                Ip = cgiRequest.Ip,
                CgiRequest = cgiRequest,
                ErrorStatus = CgiErrorType.Unauthorized
            };

            // Example: with two accounts where the first gets 401 and the second succeeds,
            // AccountInfo ends up as the second one.
            foreach (var account in cgiRequest.AccountInfoList ?? new List<AccountInfo>())
            {
                // Cancellation is checked only between accounts; a request already in flight is
                // stopped by the registration below.
                if (ct.IsCancellationRequested)
                {
                    response.ErrorStatus = CgiErrorType.Cancelled;
                    return response;
                }

                var webRequest = (HttpWebRequest)WebRequest.Create(cgiRequest.Url);
                webRequest.Credentials = new NetworkCredential(account.Id, account.Password);
                // Each account gets its own timeout, so a request with several accounts can take
                // several timeouts in total.
                webRequest.Timeout = timeoutMs;
                webRequest.ReadWriteTimeout = timeoutMs;
                if (contentsFormat == ContentsFormat.Json)
                {
                    webRequest.Accept = "application/json";
                }

                try
                {
                    // Cancelling the token aborts the pending request; the resulting WebException
                    // is reported as Cancelled in the catch below.
                    using (ct.Register(webRequest.Abort))
                    using (var webResponse = webRequest.GetResponse())
                    using (var reader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        response.Contents = reader.ReadToEnd();
                        response.AccountInfo = account;
                        response.Success = true;
                        response.ErrorStatus = CgiErrorType.None;
                        return response;
                    }
                }
                catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Refused: the next account is tried.
                }
                catch (WebException e)
                {
                    // The token is checked first because an abort raised by cancellation would
                    // otherwise be classified from its status. Exceptions other than WebException
                    // are not caught and reach the caller.
                    response.ErrorStatus = ct.IsCancellationRequested ? CgiErrorType.Cancelled : ToErrorType(e.Status);
                    return response;
                }
            }

            return response;
        }

        private static CgiErrorType ToErrorType(WebExceptionStatus status)
        {
            switch (status)
            {
                case WebExceptionStatus.Timeout:
                    return CgiErrorType.Timeout;
                case WebExceptionStatus.RequestCanceled:
                    return CgiErrorType.Cancelled;
                case WebExceptionStatus.ProtocolError:
                    // A non-401 HTTP status such as 404 or 500 arrives as ProtocolError; a 401 was
                    // already handled by the filter above.
                    return CgiErrorType.HttpError;
                default:
                    // Name resolution, connect and other transport failures all count as
                    // ConnectionFailed.
                    return CgiErrorType.ConnectionFailed;
            }
        }
    }

    /// <summary>
    /// Connection-test outcome as the config page shows it.
    /// </summary>
    public static class ConnectionTestResult
    {
        public enum ErrorType
        {
            None,
            Unauthorized,
            Timeout,
            Failed
        }

        public static ErrorType ConvertToErrorTypeFrom(CgiErrorType cgiErrorType)
        {
            switch (cgiErrorType)
            {
                case CgiErrorType.None:
                    return ErrorType.None;
                case CgiErrorType.Unauthorized:
                    return ErrorType.Unauthorized;
                case CgiErrorType.Timeout:
                    return ErrorType.Timeout;
                // ConnectionFailed, Cancelled and HttpError all show as Failed.
                default:
                    return ErrorType.Failed;
            }
        }
    }
}
