/*
 * Decorates an IAntispamScanner so that a TimeoutException from the inner scan becomes a result
 * instead of an exception; any other exception passes through unchanged.
 */
using System;

using Exchange.Scanning.Antispam.Interfaces;

namespace Enterprise.Scanning.Antispam
{
    public class TimeoutHandlingAntispamScanner : IAntispamScanner
    {
        private readonly IAntispamScanner _antispamScanner;

        public TimeoutHandlingAntispamScanner(IAntispamScanner antispamScanner)
        {
            _antispamScanner = antispamScanner;
        }

        public AntispamScanResult Scan(
            Guid storeObjectId,
            Envelope envelope,
            AntispamScanSettings settings,
            string mailSubject)
        {
            try
            {
                return _antispamScanner.Scan(storeObjectId, envelope, settings, mailSubject);
            }
            catch (TimeoutException)
            {
                // The substitute result sets IsScanTimedOut and a KasStatus.Error engine result,
                // with an empty Version and DataBaseInfo.
                return new AntispamScanResult
                {
                    EngineResult = new KasScanResult(KasStatus.Error),
                    IsScanTimedOut = true,
                    BinariesVersion = new Version(),
                    DataBaseInfo = new DataBaseInfo()
                };
            }
        }
    }
}
