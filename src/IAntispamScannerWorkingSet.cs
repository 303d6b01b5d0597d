/*
 * Joins scanner, MIME parser and session-pool reset so one object fills both pools.
 */
namespace Enterprise.Scanning.Antispam
{
    public interface IAntispamScannerWorkingSet : IAntispamScanner, IMimeParser, IKasSessionPoolResetter
    {
    }
}
