/*
 * Acts as scanner, MIME parser and session-pool resetter at once, recording how it was called.
 * Tests swap OnScan and OnParseMime to return set results or to throw, and use the counters and
 * the last received settings to check what reached it.
 */
using System;

using Exchange.Scanning.Antispam.Interfaces;

namespace Enterprise.Scanning.Antispam.Tests
{
    public sealed class ScannerDouble : IAntispamScannerWorkingSet
    {
        public Func<AntispamScanResult> OnScan = () => new AntispamScanResult();
        public Func<MimeParsingResult> OnParseMime = () => new MimeParsingResult();
        public AntispamScanSettings ReceivedSettings;
        public int Scans;
        public int SessionPoolResets;

        public AntispamScanResult Scan(Guid storeObjectId, Envelope envelope, AntispamScanSettings settings,
                                       string mailSubject)
        {
            Scans++;
            ReceivedSettings = settings;
            return OnScan();
        }

        public void ResetSessionPool() => SessionPoolResets++;

        public MimeParsingResult ParseMime(Guid storeObjectId, Guid storeObjectIdForMimeParts) => OnParseMime();

        /// <summary>
        /// Builds settings with the given timeout, URL extraction on and MIME-part extraction off,
        /// then scans through any scanner with fresh ids and an empty envelope.
        /// </summary>
        public static AntispamScanResult Scan(IAntispamScanner scanner, string mailSubject, double timeoutSeconds = 5)
        {
            var settings = new AntispamScanSettings(new KasConfiguration(), new FiltrationOptions(),
                TimeSpan.FromSeconds(timeoutSeconds), true, false, Guid.NewGuid());
            return scanner.Scan(Guid.NewGuid(), new Envelope(), settings, mailSubject);
        }
    }
}
