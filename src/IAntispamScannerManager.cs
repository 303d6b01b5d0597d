/*
 * WCF contract with a single operation that asks the service to reload its database.
 */
using System.ServiceModel;

namespace Enterprise.Scanning.Antispam {
    [ServiceContract]
    public interface IAntispamScannerManager {
        [OperationContract]
        void ReloadDataBase();
    }
}
