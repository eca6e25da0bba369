// Stand-in for NetOffice's OfficeApi: the ribbon interfaces between an Office host and an add-in,
// and the built-in document properties.
using System.Collections;
using System.Collections.Generic;

namespace NetOffice.OfficeApi
{
    /// <summary>The ribbon control a callback is made for: its id in the ribbon XML and its context.</summary>
    public class IRibbonControl : COMObject
    {
        public IRibbonControl(string id, object context = null)
        {
            Id = id;
            Context = context;
        }

        public string Id { get; private set; }

        /// <summary>The window or selection the control sits in (for a context menu: the selected items).</summary>
        public object Context { get; private set; }

        public string Tag { get; set; }
    }

    public class DocumentProperty : COMObject
    {
        public DocumentProperty(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; set; }
    }

    public class DocumentProperties : COMObject, IEnumerable<DocumentProperty>
    {
        readonly List<DocumentProperty> m_items = new List<DocumentProperty>();

        public int Count { get { return m_items.Count; } }

        public DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null)
        {
            var property = new DocumentProperty(Name, Value);
            m_items.Add(property);
            return property;
        }

        public IEnumerator<DocumentProperty> GetEnumerator() { return m_items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace NetOffice.OfficeApi.Native
{
    /// <summary>The host's ribbon, handed to the add-in's onLoad callback.</summary>
    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
    }

    /// <summary>What an add-in with its own ribbon offers the host.</summary>
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }
}
