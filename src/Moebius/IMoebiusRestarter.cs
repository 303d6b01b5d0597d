/*
 * Contract with a single operation that restarts Moebius on request.
 */
namespace Enterprise.Scanning.Antispam.Moebius
{
    public interface IMoebiusRestarter
    {
        void RestartMoebius();
    }
}
