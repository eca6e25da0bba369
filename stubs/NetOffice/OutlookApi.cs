// Stand-in for NetOffice's OutlookApi: an in-memory Outlook with explorer and inspector windows, their
// selections and events, mails with recipients, attachments and user properties, and folders. There
// is no mail store: the host fills the items, and what only Outlook can do (open a .msg file, convert
// an item) reports that Outlook is not here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using NetOffice.OutlookApi.Enums;

namespace NetOffice.OutlookApi
{
    public delegate void Explorers_NewExplorerEventHandler(_Explorer Explorer);
    public delegate void Inspectors_NewInspectorEventHandler(_Inspector Inspector);
    public delegate void Explorer_SelectionChangeEventHandler();
    public delegate void Explorer_AttachmentSelectionChangeEventHandler();
    public delegate void Inspector_AttachmentSelectionChangeEventHandler();

    public class Application : COMObject
    {
        public Application()
        {
            Explorers = new Explorers();
            Inspectors = new Inspectors();
            Session = new _NameSpace();
        }

        /// <summary>Outlook's version, e.g. "16.0"; the stand-in's can be set by the host.</summary>
        public string Version { get; set; } = "16.0";

        public Explorers Explorers { get; private set; }

        public Inspectors Inspectors { get; private set; }

        public _NameSpace Session { get; private set; }

        public _Explorer ActiveExplorer() { return Explorers.Active; }

        public _Inspector ActiveInspector() { return Inspectors.Active; }
    }

    public class Explorers : HostCollection<Explorer>
    {
        public event Explorers_NewExplorerEventHandler NewExplorerEvent;

        public Explorer Add(string caption)
        {
            var exp = Activate(e => false, () => new Explorer(caption));
            NewExplorerEvent?.Invoke(exp);
            return exp;
        }
    }

    public class Inspectors : HostCollection<Inspector>
    {
        public event Inspectors_NewInspectorEventHandler NewInspectorEvent;

        public Inspector Add(object Item)
        {
            var ins = Activate(i => false, () => new Inspector(Item));
            NewInspectorEvent?.Invoke(ins);
            return ins;
        }
    }

    public class _Explorer : COMObject
    {
        public string Caption { get; protected set; }
    }

    public class Explorer : _Explorer
    {
        readonly List<object> m_selection = new List<object>();

        internal Explorer(string caption)
        {
            Caption = caption;
            AttachmentSelection = new AttachmentSelection(null, null);
        }

        public event Explorer_SelectionChangeEventHandler SelectionChangeEvent;

        public event Explorer_AttachmentSelectionChangeEventHandler AttachmentSelectionChangeEvent;

        public Selection Selection { get { return new Selection(m_selection); } }

        public AttachmentSelection AttachmentSelection { get; private set; }

        public void AddToSelection(object Item)
        {
            m_selection.Add(Item);
            SelectionChangeEvent?.Invoke();
        }

        public void ClearSelection()
        {
            m_selection.Clear();
            SelectionChangeEvent?.Invoke();
        }

        /// <summary>Selects attachments in the reading pane.</summary>
        public void SelectAttachments(params Attachment[] attachments)
        {
            AttachmentSelection = new AttachmentSelection(null, attachments);
            AttachmentSelectionChangeEvent?.Invoke();
        }
    }

    public class _Inspector : COMObject
    {
        public string Caption { get; protected set; }
    }

    public class Inspector : _Inspector
    {
        internal Inspector(object item)
        {
            CurrentItem = item;
            Caption = (item as MailItem)?.Subject;
            AttachmentSelection = new AttachmentSelection(null, null);
        }

        public event Inspector_AttachmentSelectionChangeEventHandler AttachmentSelectionChangeEvent;

        public object CurrentItem { get; private set; }

        public AttachmentSelection AttachmentSelection { get; private set; }

        public void SelectAttachments(params Attachment[] attachments)
        {
            AttachmentSelection = new AttachmentSelection(null, attachments);
            AttachmentSelectionChangeEvent?.Invoke();
        }
    }

    public class Selection : COMObject, IEnumerable<object>
    {
        readonly List<object> m_items;

        internal Selection(IEnumerable<object> items) { m_items = items.ToList(); }

        public int Count { get { return m_items.Count; } }

        public IEnumerator<object> GetEnumerator() { return m_items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Selected attachments; wraps what the host hands in (a context menu's context).</summary>
    public class AttachmentSelection : COMObject, IEnumerable<Attachment>
    {
        readonly List<Attachment> m_items;

        public AttachmentSelection(ICOMObject parentObject, object comProxy)
        {
            m_items = (comProxy as IEnumerable<Attachment>)?.ToList() ?? new List<Attachment>();
        }

        public int Count { get { return m_items.Count; } }

        public IEnumerator<Attachment> GetEnumerator() { return m_items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class _NameSpace : COMObject
    {
        readonly List<MAPIFolder> m_folders = new List<MAPIFolder>();

        public MAPIFolder AddFolder(string name, string entryId, string storeId)
        {
            var folder = new MAPIFolder(name, entryId, storeId);
            m_folders.Add(folder);
            return folder;
        }

        /// <summary>The folder with the ids; Outlook fails for an unknown one.</summary>
        public MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null)
        {
            var f = m_folders.FirstOrDefault(x => x.EntryID == EntryIDFolder && (EntryIDStore == null || Equals(x.StoreID, EntryIDStore)));
            if (f == null)
                throw new COMException("The folder is not found.", unchecked((int)0x8004010F));
            return f;
        }

        /// <summary>The folders the host added (Outlook: the stores' top folders).</summary>
        public IEnumerable<MAPIFolder> Folders { get { return m_folders; } }

        /// <summary>Reading a .msg file needs Outlook itself.</summary>
        public object OpenSharedItem(string Path)
        {
            throw new COMException("Outlook is not here (NetOffice stand-in): cannot open " + Path, unchecked((int)0x80040154));
        }
    }

    public class MAPIFolder : COMObject
    {
        internal MAPIFolder(string name, string entryId, string storeId)
        {
            Name = name;
            EntryID = entryId;
            StoreID = storeId;
            Items = new List<object>();
            Folders = new List<MAPIFolder>();
        }

        public string Name { get; private set; }
        public string EntryID { get; private set; }
        public string StoreID { get; private set; }
        public List<object> Items { get; private set; }
        public List<MAPIFolder> Folders { get; private set; }
    }

    /// <summary>MAPI properties by their schema name; the stand-in keeps those the host sets.</summary>
    public class PropertyAccessor : COMObject
    {
        readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        public object GetProperty(string SchemaName)
        {
            object value;
            if (!m_values.TryGetValue(SchemaName, out value))
                throw new COMException("The property is not found: " + SchemaName, unchecked((int)0x8004010F));
            return value;
        }

        public void SetProperty(string SchemaName, object Value) { m_values[SchemaName] = Value; }
    }

    public class MailItem : COMObject
    {
        public MailItem()
        {
            Recipients = new Recipients();
            Attachments = new Attachments(this);
            UserProperties = new UserProperties();
            PropertyAccessor = new PropertyAccessor();
            Categories = "";
            BodyFormat = OlBodyFormat.olFormatPlain;
        }

        public string Subject { get; set; }
        /// <summary>
        /// These are settable so the host can fill them. In Outlook, SenderName,
        /// SenderEmailAddress, ReceivedTime and SentOn are read-only.
        /// </summary>
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public string Body { get; set; }
        public OlBodyFormat BodyFormat { get; set; }
        public DateTime ReceivedTime { get; set; }
        public DateTime SentOn { get; set; }
        public string Categories { get; set; }
        public Recipients Recipients { get; private set; }
        public Attachments Attachments { get; private set; }
        public UserProperties UserProperties { get; private set; }
        public PropertyAccessor PropertyAccessor { get; private set; }

        /// <summary>The folder the mail is in, after Move.</summary>
        public MAPIFolder Parent { get; private set; }

        /// <summary>Number of times the item was saved (the stand-in has no store to write to).</summary>
        public int Saved { get; private set; }

        public void Save() { Saved++; }

        /// <summary>Writing an item as a file (.msg, RTF, ...) needs Outlook itself.</summary>
        public void SaveAs(string Path, object Type = null)
        {
            throw new COMException("Outlook is not here (NetOffice stand-in): cannot save the item as " + Path, unchecked((int)0x80040154));
        }

        /// <summary>
        /// This returns the same object, and its Parent changes. Outlook returns the moved item as
        /// a separate object.
        /// </summary>
        public object Move(MAPIFolder DestFldr)
        {
            Parent?.Items.Remove(this);
            Parent = DestFldr;
            DestFldr.Items.Add(this);
            return this;
        }
    }

    public class Recipient : COMObject
    {
        public string Name { get; set; }
        public string Address { get; set; }
        /// <summary>An OlMailRecipientType value.</summary>
        public int Type { get; set; }
    }

    public class Recipients : COMObject, IEnumerable<Recipient>
    {
        readonly List<Recipient> m_items = new List<Recipient>();

        public int Count { get { return m_items.Count; } }

        public Recipient Add(string Name)
        {
            var recipient = new Recipient { Name = Name, Address = Name, Type = (int)OlMailRecipientType.olTo };
            m_items.Add(recipient);
            return recipient;
        }

        public IEnumerator<Recipient> GetEnumerator() { return m_items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Attachment : COMObject
    {
        readonly string m_source;

        internal Attachment(object parent, string source, int index)
        {
            Parent = parent;
            m_source = source;
            Index = index;
            FileName = System.IO.Path.GetFileName(source);
            Type = OlAttachmentType.olByValue;
            PropertyAccessor = new PropertyAccessor();
        }

        /// <summary>
        /// This is settable here. In Outlook an attachment's FileName is read-only.
        /// </summary>
        public string FileName { get; set; }
        public int Index { get; private set; }
        public object Parent { get; private set; }
        public OlAttachmentType Type { get; set; }
        public PropertyAccessor PropertyAccessor { get; private set; }

        public void SaveAsFile(string Path)
        {
            // The content is read from the source path only now, so a change to that file or its
            // removal after Add shows up here. Outlook copies the content of a by-value attachment
            // when it is added.
            File.Copy(m_source, Path, true);
        }
    }

    public class Attachments : COMObject, IEnumerable<Attachment>
    {
        readonly object m_parent;
        readonly List<Attachment> m_items = new List<Attachment>();

        internal Attachments(object parent) { m_parent = parent; }

        public int Count { get { return m_items.Count; } }

        /// <summary>Attaches a copy of the file (by value).</summary>
        public Attachment Add(string Source)
        {
            var attachment = new Attachment(m_parent, Source, m_items.Count + 1);
            m_items.Add(attachment);
            return attachment;
        }

        public IEnumerator<Attachment> GetEnumerator() { return m_items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class UserProperty : COMObject
    {
        internal UserProperty(string name, OlUserPropertyType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }
        public OlUserPropertyType Type { get; private set; }
        public object Value { get; set; }
    }

    public class UserProperties : COMObject, IEnumerable<UserProperty>
    {
        readonly List<UserProperty> m_items = new List<UserProperty>();

        public int Count { get { return m_items.Count; } }

        /// <summary>Adds the property, or returns the one of that name.</summary>
        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            var p = m_items.FirstOrDefault(x => x.Name == Name);
            if (p == null)
                m_items.Add(p = new UserProperty(Name, Type));
            return p;
        }

        public IEnumerator<UserProperty> GetEnumerator() { return m_items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace NetOffice.OutlookApi.Enums
{
    public enum OlUserPropertyType
    {
        olOutlookInternal = 0,
        olText = 1,
        olNumber = 3,
        olDateTime = 5,
        olYesNo = 6,
    }

    public enum OlFormatText
    {
        olFormatTextText = 1,
    }

    public enum OlMailRecipientType
    {
        olOriginator = 0,
        olTo = 1,
        olCC = 2,
        olBCC = 3,
    }

    public enum OlBodyFormat
    {
        olFormatUnspecified = 0,
        olFormatPlain = 1,
        olFormatHTML = 2,
        olFormatRichText = 3,
    }

    public enum OlAttachmentType
    {
        olByValue = 1,
        olByReference = 4,
        olEmbeddeditem = 5,
        olOLE = 6,
    }

    public enum OlSaveAsType
    {
        olTXT = 0,
        olRTF = 1,
        olTemplate = 2,
        olMSG = 3,
        olDoc = 4,
        olHTML = 5,
        olVCard = 6,
        olVCal = 7,
        olICal = 8,
        olMSGUnicode = 9,
        olMHTML = 10,
    }
}
