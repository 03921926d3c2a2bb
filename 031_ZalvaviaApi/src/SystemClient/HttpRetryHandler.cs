/*
 * Retries outgoing HTTP requests using a Polly policy built once from ServiceRetryOptions. Network
 * errors raised as HttpRequestException are retried. Responses are retried only when their status
 * code is in the configured list. The waits between attempts follow decorrelated jitter backoff
 * around the median first delay. SendAsync stores the request method and URI in the Polly context
 * so that the retry callback can log them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Zalvavia.Api.Hosting;
using log4net;
using Polly;
using Polly.Contrib.WaitAndRetry;
using Polly.Retry;

namespace Zalvavia.Api.SystemClient
{
    public class HttpRetryHandler : DelegatingHandler
    {
        private readonly IAsyncPolicy<HttpResponseMessage> _policy;
        private static readonly ILog Log = LogManager.GetLogger(typeof(HttpRetryHandler));
        private const string RequestUriKey = "RequestUri";
        private const string RequestMethodKey = "RequestMethod";
        
        public HttpRetryHandler(ServiceRetryOptions options)
        {
            _policy = ToPolicy(options);
        }

        private static IAsyncPolicy<HttpResponseMessage> ToPolicy(ServiceRetryOptions options)
        {
            var policyBuilder = Policy<HttpResponseMessage>.Handle<HttpRequestException>();
            var codes = new HashSet<int>(options.HandledResultCodes);
            // With an empty code list, no response is retried, whatever its status.
            if (codes.Any())
            {
                policyBuilder.OrResult(response => codes.Contains((int) response.StatusCode));
            }

            // RetryCount counts the retries after the first attempt, so 3 means up to 4 sends.
            // fastFirst makes the first retry immediate.
            AsyncRetryPolicy<HttpResponseMessage> policy = policyBuilder.WaitAndRetryAsync(Backoff.DecorrelatedJitterBackoffV2(medianFirstRetryDelay: 
                    TimeSpan.FromMilliseconds(options.MedianFirstRetryDelay),
                retryCount: options.RetryCount,
                fastFirst: options.FastFirst),
                onRetry: OnHttpRetry);
            return  policy;
        }
        
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Context context = new Context
            {
                [RequestMethodKey] = request.Method,
                [RequestUriKey] = request.RequestUri
            };
            // The same request message is sent again by the inner handlers on every attempt.
            return await _policy.ExecuteAsync(async ctx =>
                await base.SendAsync(request, cancellationToken).ConfigureAwait(false), context).ConfigureAwait(false);
        }
        
        private static void OnHttpRetry(DelegateResult<HttpResponseMessage> result, TimeSpan timeSpan, int retryCount, Context context)
        {
            string method = context.TryGetValue(RequestMethodKey, out object o) ? o?.ToString() ?? "?" : "?";
            string uri = context.TryGetValue(RequestUriKey, out object u) ? u?.ToString() ?? "?" : "?";
            if (result.Result != null)
            {
                Log.Warn($"Request {method} {uri} failed with {result.Result.StatusCode}. Waiting {timeSpan} before next retry. Retry attempt {retryCount}");
                // The failed response is disposed before the next attempt, because only the last
                // result is returned to the caller.
                result.Result.Dispose();
            }
            else
            {
                Log.Warn($"Request {method} {uri} failed because of network failure. Waiting {timeSpan} before next retry. Retry attempt {retryCount}");
            }
        }
    }
}
