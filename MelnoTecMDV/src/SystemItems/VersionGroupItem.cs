/*
 * Groups several versions of one parent item into a single tree node that lists them in ascending
 * version order and is labelled with their range. The constructor sorts the given list, builds the
 * label and copies the versions into its own collection, whose ends MinVersion and MaxVersion
 * read. Children appear only in ContentViewStructure mode, and two groups count as equal when they
 * share a parent and their version ranges overlap.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;

using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection;

using TorroNix.Collections;

namespace TorroNix.SystemItems
{
    /// <summary>
    /// Nur im Tree - Sammlung mehrerer Versionen eines Item
    /// </summary>
    class VersionGroupItem : BaseItem
    {
        /// <summary>
        /// The Id joins the parent's Id, a fixed text and a new Guid, so each group gets a fresh Id
        /// even for the same versions. The caller's list is sorted in place.
        /// </summary>
        public VersionGroupItem(SystemConnection conn, BaseItem parent, List<VersionItem> childVersions) :
            base(conn, parent.Id + ap.atn(56649194) + Guid.NewGuid().ToString())
        {
            childVersions.Sort((VersionItem a, VersionItem b) => (new CKVersion.AscendingComparer()).Compare(a.Version, b.Version));
            // The label depends on the count: no versions gives a translated text, one gives that
            // version, and more give the first and last after sorting. For example, versions 3, 1,
            // 2 show as 1 to 3.
            if (childVersions.Count == 0)
            {
                this.name = tr._(ap.atn(56729596));
            }
            else if (childVersions.Count == 1)
            {
                this.name = ap.atn(56705630) + childVersions[0].Version.ToString(1, Connection.Configuration.DisplayedVersionFields) + ap.atn(56717297);
            }
            else
            {
                this.name = ap.atn(56705630) + childVersions[0].Version.ToString(1, Connection.Configuration.DisplayedVersionFields) + ap.atn(56716404) + childVersions[childVersions.Count - 1].Version.ToString(1, Connection.Configuration.DisplayedVersionFields) + ap.atn(56717297);
            }
            this.children = new ObservableCollection<BaseItem>();
            foreach (VersionItem item in childVersions)
            {
                this.children.Add(item);
            }
            this.NumChildren = (uint)this.children.Count;
            this.Parent = parent;
            this.Timestamp = DateTime.Now;
            this.Type = tr._(ap.atn(56729587));
        }

        public override string Name
        {
            get { return this.name; }
        }

        public override void SetName(IParentWindow pwin, string value)
        {
        }

        /// <summary>
        /// This relies on the constructor's ascending sort; an empty group yields a default
        /// CKVersion.
        /// </summary>
        public CKVersion MinVersion
        {
            get
            {
                if (this.children.Count != 0 && this.children[0] is VersionItem)
                {
                    return ((VersionItem)this.children[0]).Version;
                }
                return new CKVersion();
            }
        }

        public CKVersion MaxVersion
        {
            get
            {
                if (this.children.Count != 0 && this.children[this.children.Count - 1] is VersionItem)
                {
                    return ((VersionItem)this.children[this.children.Count - 1]).Version;
                }
                return new CKVersion();
            }
        }

        public override Task<IBaseItemCollection> GetChildItems(ViewMode mode)
        {
            if (mode != ViewMode.ContentViewStructure)
            {
                return Task.FromResult<IBaseItemCollection>(BaseItem.EmptyList);
            }
            return Task.FromResult<IBaseItemCollection>(new WrappedBaseItemCollection(this.children, null));
        }

        public override bool HasChildren(ViewMode mode)
        {
            return mode == ViewMode.ContentViewStructure && this.NumChildren > 0u;
        }

        public override bool VisibleChild(ViewMode mode, BaseItem item)
        {
            return mode == ViewMode.ContentViewStructure && item is VersionItem;
        }

        protected override uint SortLevel
        {
            get { return 0x20064; }
        }

        /// <summary>
        /// Only the parent feeds the hash, because groups that Equals treats as equal always share
        /// a parent.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Parent.GetHashCode() ^ 0x70F0F0F0;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is VersionGroupItem))
            {
                return base.Equals(obj);
            }
            VersionGroupItem versionGroupItem = (VersionGroupItem)obj;
            // Groups 1..3 and 3..5 are equal because 1 > 5 and 3 < 3 are both false, so touching
            // ranges count as overlapping. Groups 1..3 and 4..5 are not, because 3 < 4.
            return versionGroupItem.Parent == this.Parent && !(this.MinVersion > versionGroupItem.MaxVersion) && !(this.MaxVersion < versionGroupItem.MinVersion);
        }

        private ObservableCollection<BaseItem> children;

        private string name;
    }
}
