/*
 * Runs a call up to Attempts times with Pause between failures and rethrows the last failure.
 */
namespace Common
{
    using System;
    using System.Net;
    using System.Threading;

    public static class RetryHelper
    {
        private const int Attempts = 3;
        private static readonly TimeSpan Pause = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// While true, a WebException is thrown at once instead of being retried.
        /// </summary>
        public static bool SkipWebExceptions { get; set; } = true;

        public static void Execute(Action action)
        {
            Execute(() =>
            {
                action();
                return true;
            });
        }

        public static T Execute<T>(Func<T> func)
        {
            // The loop ends only by returning or by an exception no filter catches: with Attempts
            // 3, failures 1 and 2 sleep and retry, and the third propagates.
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return func();
                }
                catch (WebException) when (SkipWebExceptions)
                {
                    // With the flag off, a WebException falls through to the retry filter below.
                    throw;
                }
                catch (Exception) when (attempt < Attempts)
                {
                    Thread.Sleep(Pause);
                }
            }
        }
    }
}
