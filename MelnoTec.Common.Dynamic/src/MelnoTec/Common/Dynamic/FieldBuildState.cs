namespace MelnoTec.Common.Dynamic
{
    /// <summary>
    /// Holds the builder of one field while its class is being emitted.
    /// </summary>
    public class FieldBuildState
    {
        internal FieldBuildState(System.Reflection.Emit.FieldBuilder builder)
        {
            Builder = builder;
        }

        public System.Reflection.Emit.FieldBuilder Builder { get; private set; }
    }
}
