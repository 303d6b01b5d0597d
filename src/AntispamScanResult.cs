/*
 * Holds one scan's engine verdict, its timeout flag and engine version data, plus two ready-made
 * failure results. Error and TimedOut both report KasStatus.Error and differ only in
 * IsScanTimedOut.
 */
using System;

using Exchange.Scanning.Antispam.Interfaces;

namespace Enterprise.Scanning.Antispam
{
    public class AntispamScanResult
    {
        /// <summary>
        /// Each read builds a new object, so a caller can change a returned failure result without
        /// affecting later ones.
        /// </summary>
        public static AntispamScanResult Error => CreateFailed(false);

        public static AntispamScanResult TimedOut => CreateFailed(true);

        public KasScanResult EngineResult { get; set; }

        public bool IsScanTimedOut { get; set; }

        public Version BinariesVersion { get; set; }

        public DataBaseInfo DataBaseInfo { get; set; }

        private static AntispamScanResult CreateFailed(bool isScanTimedOut)
        {
            return new AntispamScanResult
            {
                EngineResult = new KasScanResult(KasStatus.Error),
                IsScanTimedOut = isScanTimedOut,
                BinariesVersion = new Version(),
                DataBaseInfo = new DataBaseInfo()
            };
        }
    }
}
