// Stand-in for the anti-spam engine: every mail gets one fixed verdict, NotSpam.
using System;

using Enterprise.Scanning.Antispam;
using Exchange.Scanning.Antispam.Interfaces;

namespace Example
{
    public sealed class AntispamEngineStandIn : IAntispamScannerWorkingSet
    {
        public AntispamScanResult Scan(Guid storeObjectId, Envelope envelope, AntispamScanSettings settings,
                                       string mailSubject)
        {
            // All four arguments are ignored and only EngineResult is set, so IsScanTimedOut stays
            // false and BinariesVersion and DataBaseInfo stay null.
            return new AntispamScanResult { EngineResult = new KasScanResult(KasStatus.NotSpam) };
        }

        /// <summary>
        /// Nothing is pooled here, so a reset has no effect.
        /// </summary>
        public void ResetSessionPool()
        {
        }

        public MimeParsingResult ParseMime(Guid storeObjectId, Guid storeObjectIdForMimeParts)
        {
            return new MimeParsingResult();
        }
    }
}
