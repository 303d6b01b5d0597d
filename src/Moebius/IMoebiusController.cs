/*
 * Start and stop control for Moebius; MoebiusController implements StartAsync by queuing the start
 * on a job executer.
 */
namespace Enterprise.Scanning.Antispam.Moebius
{
    public interface IMoebiusController
    {
        void StartAsync();
        void Stop();
    }
}
