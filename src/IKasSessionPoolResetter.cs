/*
 * Single-operation contract for resetting a KAS session pool; MoebiusController calls it after
 * each successful Moebius start.
 */
namespace Enterprise.Scanning.Antispam
{
    public interface IKasSessionPoolResetter
    {
        void ResetSessionPool();
    }
}
