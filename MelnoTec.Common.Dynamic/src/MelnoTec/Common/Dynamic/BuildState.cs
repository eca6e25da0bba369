/*
 * Resolves a dynamic class description to a type within one build pass. It checks the factory's
 * finished types first, then classes already begun in this pass, and otherwise builds the class.
 */
namespace MelnoTec.Common.Dynamic
{
    public class BuildState
    {
        private readonly DynamicTypeFactory m_factory;
        private readonly System.Collections.Generic.Dictionary<string, ClassBuildState> classes = new System.Collections.Generic.Dictionary<string, ClassBuildState>();

        internal BuildState(DynamicTypeFactory factory)
        {
            m_factory = factory;
        }

        internal System.Type ResolveClassType(DynamicClassInfo t)
        {
            var key = t.ResultingClassName;
            if (m_factory.Types.ContainsKey(key))
            {
                return m_factory.Types[key];
            }

            if (!Classes.ContainsKey(key))
            {
                // BuildClass must add the class to Classes under this key, or the lookup below
                // throws.
                m_factory.BuildClass(this, t);
            }

            return Classes[key].TypeBuilder;
        }

        public System.Collections.Generic.Dictionary<string, ClassBuildState> Classes => classes;
    }
}
