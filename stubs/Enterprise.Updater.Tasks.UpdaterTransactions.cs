// Stand-in for the product's updater (Enterprise.Updater.Tasks.UpdaterTransactions).
namespace Enterprise.Updater.Tasks.UpdaterTransactions
{
    public interface IBasesSmokeTester
    {
        void PerformBasesSmokeTest();
    }
}
