/*
 * Checks the retry count, the exception that surfaces after the last attempt, and RetryHelper's
 * WebException switch.
 */
namespace Installer.Tests
{
    using System;
    using System.IO;
    using System.Net;
    using Common;
    using Xunit;

    public class RetryHelperTests
    {
        [Fact]
        public void FailingCallIsRetriedThenItsLastExceptionRethrown()
        {
            int calls = 0;
            // Call 1 throws and sleeps, call 2 returns 42, so there are two calls.
            int value = RetryHelper.Execute(() => ++calls < 2 ? throw new IOException() : 42);
            Assert.Equal(42, value);
            Assert.Equal(2, calls);

            calls = 0;
            // All three attempts fail; the third one's message, 3, is the one rethrown.
            var thrown = Assert.Throws<InvalidOperationException>(() => RetryHelper.Execute(() => throw new InvalidOperationException((++calls).ToString())));
            Assert.Equal(3, calls);
            Assert.Equal("3", thrown.Message);
        }

        [Fact]
        public void WebExceptionIsRetriedOnlyWhileNotSkipped()
        {
            int calls = 0;
            // With the default flag, the first WebException escapes after one call.
            Assert.Throws<WebException>(() => RetryHelper.Execute(() => { calls++; throw new WebException(); }));
            Assert.Equal(1, calls);

            calls = 0;
            // The flag is static and shared, so finally restores its default for other tests.
            RetryHelper.SkipWebExceptions = false;
            try
            {
                Assert.Throws<WebException>(() => RetryHelper.Execute(() => { calls++; throw new WebException(); }));
            }
            finally
            {
                RetryHelper.SkipWebExceptions = true;
            }
            Assert.Equal(3, calls);
        }
    }
}
