namespace MelnoTec.Common.WPF
{
    #region ModelBindingDirection

    /// <summary>
    /// Determines the direction of the binding update.
    /// </summary>
    public enum ModelBindingDirection
    {
        /// <summary>
        /// Source and destination are bound together so updates will always propagete from source to destination or
        /// vice versa.
        /// </summary>
        TwoWay, 
        
        /// <summary>
        /// The flow of updates is from source to destination.
        /// </summary>
        SrcToDst, 
        
        /// <summary>
        /// The flow of updates is from destination to source.
        /// </summary>
        DstToSrc
    }

    #endregion
}
