using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace TorroNix.Config
{
    /// <summary>
    /// Group of pushed settings: a JSON object holding its sub groups and values under their names.
    /// </summary>
    internal class PushGroup
    {
        private readonly List<PushGroup> m_Groups = new List<PushGroup>();
        private readonly List<IPushValue> m_Values = new List<IPushValue>();

        public PushGroup(PushGroup parent, string name)
        {
            Name = name;
            parent?.m_Groups.Add(this);
        }

        public string Name { get; }

        internal void Add(IPushValue value) => m_Values.Add(value);

        /// <summary>Reads the group from its object; a missing object resets every value to its default.</summary>
        internal void Load(JToken token)
        {
            foreach (var group in m_Groups)
                group.Load(token?[group.Name]);
            foreach (var value in m_Values)
                value.Load(token?[value.Name]);
        }

        internal JObject Save()
        {
            var obj = new JObject();
            foreach (var group in m_Groups)
                obj[group.Name] = group.Save();
            foreach (var value in m_Values)
                obj[value.Name] = value.Save();
            return obj;
        }
    }

    /// <summary>A pushed value as its group reads and writes it.</summary>
    internal interface IPushValue
    {
        string Name { get; }
        void Load(JToken token);
        JToken Save();
    }
}
