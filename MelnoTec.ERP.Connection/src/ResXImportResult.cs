/*
 * Plain public fields describing the outcome of one ResX import.
 */
namespace MelnoTec.ERP.Connection {
    using System;

    public class ResXImportResult {
        public string TransactionId;
        public RequestResultType Type;
        public Exception Exception;
        public int ErrorCode;
    }
}
