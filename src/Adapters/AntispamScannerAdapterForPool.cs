/*
 * Exposes a pool of IAntispamScanner objects as an IAntispamScanner itself. Each Scan call goes
 * through the base class Execute, whose delegate receives an adaptee and a remaining-time value.
 * The caller's settings.Timeout and a fixed two-minute infrastructure allowance are passed to
 * Execute as well. AntispamScanResult.Error and AntispamScanResult.TimedOut are supplied as its
 * fallback values.
 */
using System;
using Enterprise.Common.Logging;
using Enterprise.Common.Patterns.ObjectsPooling;
using Enterprise.Common.Services;
using Enterprise.Common.Services.ServiceProcessManagement;
using Exchange.Scanning.Antispam.Interfaces;

namespace Enterprise.Scanning.Antispam.Adapters
{
    public sealed class AntispamScannerAdapterForPool : TolerantToShutdownObjectsPoolAdapterBase<IAntispamScanner>,
        IAntispamScanner
    {
        /// <summary>
        /// Fixed two-minute allowance given to Execute next to the per-call settings.Timeout; the
        /// constructor offers no way to change it.
        /// </summary>
        private readonly TimeSpan _antispamInfrastructureTimeout = TimeSpan.FromMinutes(2);

        public AntispamScannerAdapterForPool(
            IObjectsPool<IAntispamScanner> objectsPool,
            IOutprocControllerStateProvider outprocControllerStateProvider,
            ISupportInformationLogger supportInformationLogger)
            : base(objectsPool, outprocControllerStateProvider, supportInformationLogger)
        {
        }

        public AntispamScanResult Scan(
            Guid storeObjectId,
            Envelope envelope,
            AntispamScanSettings settings,
            string mailSubject)
        {
            // Settings are rebuilt inside the delegate instead of being forwarded. The adaptee
            // gets remainingTime as the third constructor argument, and the other five values are
            // copied from the caller's settings.
            return Execute<AntispamScanResult>(
                (adaptee, remainingTime) => adaptee.Scan(
                    storeObjectId,
                    envelope,
                    new AntispamScanSettings(
                        settings.KasConfiguration,
                        settings.FiltrationOptions,
                        remainingTime,
                        settings.ExtractUrlsForAntiphishing,
                        settings.ExtractMimePartsForAntiphishing,
                        settings.StoreObjectIdForMimeParts),
                    mailSubject),
                settings.Timeout,
                _antispamInfrastructureTimeout,
                AntispamScanResult.Error,
                AntispamScanResult.TimedOut);
        }
    }
}
