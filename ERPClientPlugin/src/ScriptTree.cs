/*
 * Builds the nodes of the scripting tree in the client plugin: a root node titled "Scripting", a
 * fixed set of class descriptors for objects exposed to scripts, and member nodes that hang below
 * script container nodes. Member nodes take their element cache and parent ID from their
 * container. They can also put the container's name in front of their own internal name to form a
 * dotted path. The root reports ID 0 and parent 0, and member nodes without a container also
 * report parent 0.
 */
using System;
using System.Security.Cryptography;


using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using System.Windows.Controls;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting.DMS;


namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Tree node for one script member; it keeps a reference to its container, so its name prefix
    /// and parent ID are computed from the container on each read rather than stored.
    /// </summary>
    internal class ScriptMemberTreeItem : TreeItemDataItem
    {
        #region Constructor

        ScriptContainerTreeItem m_parent;

        /// <summary>
        /// A null parent is allowed: the base then receives a null element cache, Parent yields 0
        /// and the name is never prefixed.
        /// </summary>
        public ScriptMemberTreeItem(ScriptContainerTreeItem parent, TreeItemData se, bool includePath = false)
            : base(se, parent?.ElementCache)
        {
            m_parent = parent;
            IncludePath = includePath;
        }

        #endregion

        /// <summary>
        /// When true, InternalName is qualified with the container's name, producing a dotted path.
        /// </summary>
        public bool IncludePath { get; set; }

        public override string InternalName
        {
            get
            {
                // A blank member name yields an empty string whatever IncludePath says. Otherwise
                // the container's InternalName is preferred as prefix, then its Field.Name, and
                // without either the bare name is used; e.g. container "DMS" and member "getFile"
                // give "DMS.getFile".
                if (!String.IsNullOrWhiteSpace(Data?.InternalName))
                {
                    if(IncludePath)
                    {
                        if (!String.IsNullOrWhiteSpace(m_parent?.InternalName))
                            return m_parent.InternalName + "." + Data.InternalName;
                        else
                            if (!String.IsNullOrWhiteSpace(m_parent?.Field?.Name))
                                return m_parent.Field.Name + "." + Data.InternalName;
                    }

                    return Data.InternalName;
                }
                else
                    return String.Empty;
            }
        }

        public override int Parent
        {
            get
            {
                return m_parent?.ID ?? 0;
            }
        }
    }

    public class ScriptMethodData : TreeItemData
    {
        public ScriptMethodData() : base()
        {
        }

        /// <summary>
        /// Every instance shows the same icon; the empty setter discards any assigned value, so
        /// callers cannot change it.
        /// </summary>
        public override string IconName
        {
            get
            {
                return "ClientPlugin.ERP;component/Images/mimetypes/application-x-pdf.png";
            }

            set
            {
            }
        }
    }

    internal class ScriptTreeItem : ERPTreeItem
    {
        #region Fixed Elements

        /// <summary>
        /// Descriptors for the objects scripts can reach, built anew for each tree item. Entries
        /// with ScriptType name a .NET type, while the first three have none. FileObject and
        /// DirectoryObject carry an empty InternalName, unlike the other seven, which repeat their
        /// display name.
        /// </summary>
        public ScriptClassData[] FixedClasses { get; } = new ScriptClassData[]
        {
            new ScriptClassData
            {
                DisplayName = "Application" ,
                InternalName = "Application" ,
                IconName = "ClientPlugin.ERP;component/Images/Text/plugin.png",
            },
            new ScriptClassData
            {
                DisplayName = "Plugin" ,
                InternalName = "Plugin" ,
                IconName = "ClientPlugin.ERP;component/Images/Text/plugin.png",
            },
            new ScriptClassData
            {
                DisplayName = "DataProvider" ,
                InternalName = "DataProvider" ,
                IconName = "ClientPlugin.ERP;component/Images/Text/plugin.png",
            },
            new ScriptClassData
            {
                DisplayName = "Logging" ,
                ScriptType = typeof(ScriptLoggingHelper) ,
                InternalName = "Logging" ,
                IconName = "ClientPlugin.ERP;component/Images/Text/cs-method.png",
            },
            new ScriptClassData
            {
                DisplayName = "DMS" ,
                ScriptType = typeof(JavaScriptDMSHelper) ,
                InternalName = "DMS" ,
                IconName = "ClientPlugin.ERP;component/Images/Text/cs-method.png",
            },
            new ScriptClassData
            {
                DisplayName = "SME" ,
                ScriptType = typeof(JavaScriptSMEHelper) ,
                InternalName = "SME" ,
                IconName = "ClientPlugin.ERP;component/Images/Text/cs-method.png",
            },
            new ScriptClassData
            {
                DisplayName = "MessageBox" ,
                ScriptType = typeof(JavaScriptMessageBoxHelper) ,
                InternalName = "MessageBox" ,
                IconName = "ClientPlugin.ERP;component/Images/Text/cs-method.png",
            },
            new ScriptClassData
            {
                DisplayName = "FileObject" ,
                ScriptType = typeof(FileObject) ,
                InternalName = string.Empty ,
                IconName = "ClientPlugin.ERP;component/Images/Text/image-x-generic.png",
            },
            new ScriptClassData
            {
                DisplayName = "DirectoryObject" ,
                ScriptType = typeof(DirectoryObject) ,
                InternalName = string.Empty ,
                IconName = "ClientPlugin.ERP;component/Images/Text/inode-directory.png",
            },
        };
        #endregion

        public ScriptTreeItem( MgmtCache elementCache )
            : base( elementCache )
        {
            // The icon is set after the base constructor has run, so the root node starts with the
            // script icon.
            this.SetIcon();
        }

        public override string DisplayName
        {
            get
            {
                return tr._( "Scripting" );
            }
        }

        /// <summary>
        /// DisplayName liegt hierfür nicht vor
        /// </summary>
        public override string InternalName
        {
            get
            {
                return String.Empty;
            }
        }
        /// <summary>
        /// Es gibt keinen Parent für dieses
        /// </summary>
        public override Int32 Parent
        {
            get
            {
                return 0;
            }
        }
        /// <summary>
        /// Wir hängen ganz unten im Fremdsystem
        /// </summary>
        public override Int32 ID
        {
            get
            {
                return 0;
            }
        }
        protected override void SetIcon()
        {
            this.IconName = "ClientPlugin.ERP;component/Images/FavoriteTypes/script.png";
        }

    }
}
