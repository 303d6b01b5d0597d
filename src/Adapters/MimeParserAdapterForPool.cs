/*
 * Exposes a pool of IMimeParser objects as an IMimeParser, sending each ParseMime call through the
 * base class Execute with an adaptee supplied by the base; unlike the scanner adapter, no timeouts
 * are passed.
 */
using System;

using Enterprise.Common.Logging;
using Enterprise.Common.Patterns.ObjectsPooling;
using Enterprise.Common.Services.ServiceProcessManagement;

using Exchange.Scanning.Antispam.Interfaces;

namespace Enterprise.Scanning.Antispam.Adapters
{
    public sealed class MimeParserAdapterForPool : TolerantToShutdownObjectsPoolAdapterBase<IMimeParser>,
        IMimeParser
    {
        public MimeParserAdapterForPool(
            IObjectsPool<IMimeParser> objectsPool,
            IOutprocControllerStateProvider outprocControllerStateProvider,
            ISupportInformationLogger supportInformationLogger)
            : base(objectsPool, outprocControllerStateProvider, supportInformationLogger)
        {
        }

        public MimeParsingResult ParseMime(Guid storeObjectId, Guid storeObjectIdForMimeParts)
        {
            // A new, empty MimeParsingResult is created on every call and handed to Execute as the
            // fallback value.
            return Execute<MimeParsingResult>(
                adaptee => adaptee.ParseMime(storeObjectId, storeObjectIdForMimeParts),
                new MimeParsingResult());
        }
    }
}
