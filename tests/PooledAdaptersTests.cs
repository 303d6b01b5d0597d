/*
 * Tests the pool adapters with one ScannerDouble placed in both a one-object scanner pool and a
 * one-object MIME pool, and with the test class as their support log and stopping flag. The tests
 * check that results pass through unchanged, and that settings reach the scanner with the same
 * values and a timeout no longer than the given one. They also check that scanner exceptions
 * become an Error result that is logged only while not stopping, and that a timeout in the
 * scanner, or no free object, gives a timed-out result.
 */
using System;
using System.Collections.Generic;

using Enterprise.Common.Logging;
using Enterprise.Common.Patterns.ObjectsPooling;
using Enterprise.Common.Services.ServiceProcessManagement;
using Enterprise.Scanning.Antispam.Adapters;
using Exchange.Scanning.Antispam.Interfaces;
using Xunit;

namespace Enterprise.Scanning.Antispam.Tests
{
    public class PooledAdaptersTests : ISupportInformationLogger, IOutprocControllerStateProvider
    {
        private readonly List<Exception> _written = new List<Exception>();
        /// <summary>
        /// One double shared by both adapters, so its counters and handlers apply to scans and MIME
        /// parses alike.
        /// </summary>
        private readonly ScannerDouble _scanner = new ScannerDouble();
        private readonly AntispamScannerAdapterForPool _scannerAdapter;
        private readonly MimeParserAdapterForPool _mimeParserAdapter;

        public PooledAdaptersTests()
        {
            _scannerAdapter = new AntispamScannerAdapterForPool(
                new ObjectsPool<IAntispamScanner>(new[] { _scanner }), this, this);
            _mimeParserAdapter = new MimeParserAdapterForPool(new ObjectsPool<IMimeParser>(new[] { _scanner }), this, this);
        }

        /// <summary>
        /// Set per test; when true, the adapters are expected to skip the support log.
        /// </summary>
        public bool IsStopping { get; private set; }

        void ISupportInformationLogger.WriteException(Exception exception) => _written.Add(exception);

        [Fact]
        public void Scan_ReturnsScannersResult_WithinTheSettingsTimeout()
        {
            var expected = new AntispamScanResult();
            _scanner.OnScan = () => expected;

            var settings = new AntispamScanSettings(
                new KasConfiguration(), new FiltrationOptions(), TimeSpan.FromSeconds(5), true, false, Guid.NewGuid());

            Assert.Same(expected, _scannerAdapter.Scan(Guid.NewGuid(), new Envelope(), settings, "Hello"));

            AntispamScanSettings received = _scanner.ReceivedSettings;
            // The adapter may hand the scanner a shortened timeout, but never zero and never more
            // than the settings allowed.
            Assert.InRange(received.Timeout, TimeSpan.FromTicks(1), settings.Timeout);
            Assert.Same(settings.KasConfiguration, received.KasConfiguration);
            Assert.Same(settings.FiltrationOptions, received.FiltrationOptions);
            // The two switches are given different values, true and false, so a swap between them
            // would fail these checks.
            Assert.True(received.ExtractUrlsForAntiphishing);
            Assert.False(received.ExtractMimePartsForAntiphishing);
            Assert.Equal(settings.StoreObjectIdForMimeParts, received.StoreObjectIdForMimeParts);
        }

        [Fact]
        public void ParseMime_ReturnsParsersResult()
        {
            var expected = new MimeParsingResult();
            _scanner.OnParseMime = () => expected;

            Assert.Same(expected, _mimeParserAdapter.ParseMime(Guid.NewGuid(), Guid.NewGuid()));
        }

        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 0)]
        public void Scan_FailingScanner_GivesError_WrittenUnlessStopping(bool isStopping, int written)
        {
            IsStopping = isStopping;
            _scanner.OnScan = () => throw new InvalidOperationException();

            AntispamScanResult result = ScannerDouble.Scan(_scannerAdapter, "Hello");

            Assert.Equal(KasStatus.Error, result.EngineResult.Status);
            Assert.False(result.IsScanTimedOut);
            Assert.Equal(written, _written.Count);
            // A second scan shows the failing scanner went back to the one-object pool; had it
            // not, the call could not reach it and Scans would stay at 1.
            ScannerDouble.Scan(_scannerAdapter, "Hello");
            Assert.Equal(2, _scanner.Scans);
        }

        [Fact]
        public void Scan_TimeoutInScannerOrNoFreeScanner_GivesTimedOut()
        {
            _scanner.OnScan = () => throw new TimeoutException();
            Assert.True(ScannerDouble.Scan(_scannerAdapter, "Hello").IsScanTimedOut);

            // A pool built with no objects can never hand one out, so acquiring times out; the
            // 0.05-second timeout keeps that wait short.
            var emptyPool = new AntispamScannerAdapterForPool(new ObjectsPool<IAntispamScanner>(new IAntispamScanner[0]),
                this, this);
            Assert.True(ScannerDouble.Scan(emptyPool, "Hello", 0.05).IsScanTimedOut);
        }

        [Fact]
        public void ParseMime_FailingParser_GivesEmptyResult()
        {
            _scanner.OnParseMime = () => throw new InvalidOperationException();

            Assert.NotNull(_mimeParserAdapter.ParseMime(Guid.NewGuid(), Guid.NewGuid()));
            // The parse failure is written to the support log exactly once.
            Assert.Single(_written);
        }
    }
}
