namespace MelnoTec.DMS.ClientPlugin.ERP.Debugging
{
    class InspectorData
    {
        /// <summary>
        /// Gets/sets the id of the data.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Gets/sets the MIME type of the data.
        /// </summary>
        public string MimeType { get; set; }
        /// <summary>
        /// Gets/sets the content.
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// The base data needs no processing; subclasses override this together with ProcessData.
        /// </summary>
        public virtual bool NeedsProcessing => false;

        /// <summary>
        /// The base implementation ignores mgr and param and returns the stored bytes as they are.
        /// </summary>
        public virtual byte[] ProcessData(InspectorManager mgr, string param)
        {
            return Data;
        }
    }
}
