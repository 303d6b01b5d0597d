/*
 * An immutable bundle of per-scan options: engine configuration, filtration options, scan timeout,
 * two antiphishing extraction switches and the store object id used for MIME parts. Every value is
 * set once in the constructor and exposed read-only. No value is checked, so nulls and a zero or
 * negative timeout pass through unchanged.
 */
using System;

using Exchange.Scanning.Antispam.Interfaces;

namespace Enterprise.Scanning.Antispam
{
    public class AntispamScanSettings
    {
        public AntispamScanSettings(
            KasConfiguration kasConfiguration,
            FiltrationOptions filtrationOptions,
            TimeSpan timeout,
            bool extractUrlsForAntiphishing,
            bool extractMimePartsForAntiphishing,
            Guid storeObjectIdForMimeParts)
        {
            KasConfiguration = kasConfiguration;
            FiltrationOptions = filtrationOptions;
            Timeout = timeout;
            ExtractUrlsForAntiphishing = extractUrlsForAntiphishing;
            ExtractMimePartsForAntiphishing = extractMimePartsForAntiphishing;
            StoreObjectIdForMimeParts = storeObjectIdForMimeParts;
        }

        public KasConfiguration KasConfiguration { get; }

        public FiltrationOptions FiltrationOptions { get; }

        /// <summary>
        /// The pooled adapter tests expect a scanner to receive a timeout between one tick and this
        /// value.
        /// </summary>
        public TimeSpan Timeout { get; }

        public bool ExtractUrlsForAntiphishing { get; }

        public bool ExtractMimePartsForAntiphishing { get; }

        public Guid StoreObjectIdForMimeParts { get; }
    }
}
