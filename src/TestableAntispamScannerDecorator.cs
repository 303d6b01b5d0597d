/*
 * Wraps an IAntispamScannerWorkingSet so a scan can trigger a test failure. A scan whose subject
 * contains "failure" first calls TestProductFailuresCreator. Every call, whether scan, session
 * pool reset or MIME parse, is then forwarded unchanged to the wrapped instance.
 */
using System;
using Enterprise.Common.Ksn;
using Exchange.Scanning.Antispam.Interfaces;

namespace Enterprise.Scanning.Antispam
{
    public class TestableAntispamScannerDecorator : IAntispamScannerWorkingSet
    {
        private readonly IAntispamScannerWorkingSet _decoratedScanner;

        public TestableAntispamScannerDecorator(IAntispamScannerWorkingSet decoratedScanner)
        {
            _decoratedScanner = decoratedScanner;
        }

        public AntispamScanResult Scan(Guid storeObjectId, Envelope envelope, AntispamScanSettings settings,
                                       string mailSubject)
        {
            // Case-sensitive substring match, so "failures" also triggers it and "Failure" does
            // not; a null subject throws here before any scan.
            if (mailSubject.Contains("failure"))
            {
                TestProductFailuresCreator.CreateFailureOnRequestIfTestModeIsOn();
            }

            return _decoratedScanner.Scan(storeObjectId, envelope, settings, mailSubject);
        }

        public void ResetSessionPool()
        {
            _decoratedScanner.ResetSessionPool();
        }

        public MimeParsingResult ParseMime(Guid storeObjectId, Guid storeObjectIdForMimeParts)
        {
            return _decoratedScanner.ParseMime(storeObjectId, storeObjectIdForMimeParts);
        }
    }
}
