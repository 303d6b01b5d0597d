/*
 * WCF service contract for scanning one stored object, identified by a Guid, with its envelope,
 * settings and mail subject.
 */
using System;
using System.ServiceModel;

namespace Enterprise.Scanning.Antispam
{
    [ServiceContract]
    public interface IAntispamScanner
    {
        [OperationContract]
        AntispamScanResult Scan(
            Guid storeObjectId,
            Exchange.Scanning.Antispam.Interfaces.Envelope envelope,
            AntispamScanSettings settings,
            string mailSubject);
    }
}
