/*
 * Tests the timeout-mapping scanner, the test-mode decorator and the problem emulator, each over a
 * ScannerDouble. The test class supplies the execution context and the clock, so the emulator's
 * waits are recorded instead of slept. Dispose turns test mode off after each test.
 */
using System;
using System.Collections.Generic;

using Enterprise.Common;
using Enterprise.Common.Helpers;
using Enterprise.Common.Ksn;
using Exchange.Scanning.Antispam.Interfaces;
using Xunit;

namespace Enterprise.Scanning.Antispam.Tests
{
    // Test mode is process-wide: the tests that turn it on stay here and turn it off again.
    public class TestModeScannersTests : IDisposable, IExecutionContextGetter, ICurrentTimeProvider
    {
        private readonly ScannerDouble _scanner = new ScannerDouble();
        private readonly List<TimeSpan> _waits = new List<TimeSpan>();
        /// <summary>
        /// Empty by default, so the emulator finds no marker unless a test sets one.
        /// </summary>
        private string _executionContext = string.Empty;

        public void Dispose()
        {
            TestProductFailuresCreator.IsTestModeOn = false;
        }

        string IExecutionContextGetter.GetCurrentExecutionContext() => _executionContext;

        /// <summary>
        /// Records the requested duration without waiting, so even a one-day suspension returns at
        /// once.
        /// </summary>
        void ICurrentTimeProvider.Wait(TimeSpan duration) => _waits.Add(duration);

        [Fact]
        public void TimeoutHandling_MapsTimeoutToTimedOutError_AndPassesOtherResults()
        {
            var timeoutHandling = new TimeoutHandlingAntispamScanner(_scanner);
            // A TimeoutException from below is expected to become a KasStatus.Error result with
            // IsScanTimedOut set, rather than an exception.
            _scanner.OnScan = () => throw new TimeoutException();

            AntispamScanResult result = ScannerDouble.Scan(timeoutHandling, "Hello");

            Assert.True(result.IsScanTimedOut);
            Assert.Equal(KasStatus.Error, result.EngineResult.Status);
            var scanned = new AntispamScanResult();
            _scanner.OnScan = () => scanned;
            // Any result that isn't an exception comes back as the same object.
            Assert.Same(scanned, ScannerDouble.Scan(timeoutHandling, "Hello"));
        }

        [Fact]
        public void Decorator_InTestMode_FailsOnFailureSubjectBeforeScanning()
        {
            TestProductFailuresCreator.IsTestModeOn = true;
            var decorator = new TestableAntispamScannerDecorator(_scanner);

            // The failure is thrown before the wrapped scanner runs, as Scans staying at 0
            // confirms; an ordinary subject is then scanned normally.
            Assert.Throws<InvalidOperationException>(() => ScannerDouble.Scan(decorator, "failure report"));
            Assert.Equal(0, _scanner.Scans);
            ScannerDouble.Scan(decorator, "Hello");
            Assert.Equal(1, _scanner.Scans);
        }

        [Fact]
        public void Decorator_OutsideTestMode_ScansAndHandsOnOtherCalls()
        {
            var decorator = new TestableAntispamScannerDecorator(_scanner);
            var parsed = new MimeParsingResult();
            _scanner.OnParseMime = () => parsed;

            // With test mode off, the failure subject is scanned like any other.
            ScannerDouble.Scan(decorator, "failure report");
            decorator.ResetSessionPool();

            Assert.Equal(1, _scanner.Scans);
            Assert.Equal(1, _scanner.SessionPoolResets);
            Assert.Same(parsed, decorator.ParseMime(Guid.NewGuid(), Guid.NewGuid()));
        }

        [Theory]
        [InlineData("mail ##SLOW##", 10)]
        [InlineData("mail ##SLOWER##", 120)]
        [InlineData("mail ##SUSPEND##", 86400)]
        public void Emulater_WaitsAsTheExecutionContextAsks(string executionContext, int seconds)
        {
            _executionContext = executionContext;

            new TestScannerProblemsEmulater(this, this, true).EmulateProblem();

            // Exactly one wait of that length is expected per call.
            Assert.Equal(new[] { TimeSpan.FromSeconds(seconds) }, _waits);
        }

        [Fact]
        public void Emulater_ThrowsOnError_AndDoesNothingWhenDisabled()
        {
            _executionContext = "##SLOW## ##SLOWER## ##SUSPEND## ##ERROR##";
            // Built disabled: even a context holding every marker leads to no wait and no
            // exception.
            var emulater = new TestScannerProblemsEmulater(this, this, false);

            emulater.EmulateProblem();
            Assert.Empty(_waits);

            _executionContext = "mail ##ERROR##";
            emulater.Enabled = true;
            // Assert.Throws matches the exact type, so ##ERROR## must raise a plain Exception, not
            // a subclass.
            Assert.Throws<Exception>(() => emulater.EmulateProblem());
        }
    }
}
