/*
 * WCF contract that parses the MIME content of a stored object, identified by two Guids, into a
 * MimeParsingResult.
 */
using System;
using System.ServiceModel;

namespace Enterprise.Scanning.Antispam
{
    [ServiceContract]
    public interface IMimeParser
    {
        [OperationContract]
        Exchange.Scanning.Antispam.Interfaces.MimeParsingResult ParseMime(
            Guid storeObjectId,
            Guid storeObjectIdForMimeParts);
    }
}
