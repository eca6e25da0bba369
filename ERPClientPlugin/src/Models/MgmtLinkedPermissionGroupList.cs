using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using MelnoTec.Common.WPF.TreeView;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Diese Klasse stellt die Verknüpfung zu einer Berechtigungsgruppe für die Verpackung und Installation von Anwendungen her.
    /// </summary>
    internal class MgmtLinkedPermissionGroupList : LinkedCollectionBase<MgmtPermissionGroup, MgmtPermissionGroupModel>
    {
        /// <summary>
        ///     Starts empty; ChangeCollection fills it with a model per permission group of the application.
        /// </summary>
        /// <param name="model">Das <see cref="MgmtPermissionGroupsModel"/>, dem die Gruppen gehören.</param>
        public MgmtLinkedPermissionGroupList(MgmtPermissionGroupsModel model)
            : base(group => new MgmtPermissionGroupModel(model, group))
        {
            m_Model = model;
            m_Collection = new ObservableCollection<MgmtPermissionGroupModel>();
        }

        /// <summary>
        ///     Ermittelt eine <see cref="ObservableCollection{MgmtPermissionGroupModel}"/> der <see cref="MgmtPermissionGroupModel"/>.
        /// </summary>
        public ObservableCollection<MgmtPermissionGroupModel> Collection
        {
            get { return m_Collection; }
        }

        /// <summary>
        ///     Vergleicht die Listen miteinander und füllt evtl die <see cref="ObservableCollection{MgmtPermissionGroupModel}"/>.
        /// </summary>
        /// <param name="sourceCollection">Die zugrunde liegende <see cref="IEnumerable{MgmtPermissionGroup}"/>.</param>
        protected override void CompareLists(IEnumerable<MgmtPermissionGroup> sourceCollection)
        {
            // A null source empties the list and disposes any items that are disposable.
            if (sourceCollection == null)
            {
                foreach (var _vmElem in m_Collection.OfType<IDisposable>())
                {
                    _vmElem.Dispose();
                }

                m_Collection.Clear();
            }
            else
            {
                //  Erst einmal alle aus der Liste löschen, welche nicht mehr vorhanden sind.
                foreach (var _vmElem in m_Collection.ToArray())
                {
                    // Items are matched by group Id, so a group whose Id is no longer in the
                    // source is removed and disposed.
                    if (!sourceCollection.Any(a => a.Id == _vmElem.Group.Id))
                    {
                        m_Collection.Remove(_vmElem);

                        if (_vmElem is IDisposable) ((IDisposable)_vmElem).Dispose();
                    }
                }

                // Existing models are updated in place rather than replaced, so bound views keep
                // the same item instances; unknown Ids get a new model.
                foreach (var _element in sourceCollection)
                {
                    var _linkedModel = m_Collection.FirstOrDefault(_vm => _vm.Group.Id == _element.Id);

                    if (_linkedModel == null)
                    {
                        var newItem = new MgmtPermissionGroupModel(m_Model, _element);
                        m_Collection.Add(newItem);
                    }
                    else
                    {
                        _linkedModel.Update(_element);
                    }
                }
            }
        }

        /// <summary>
        /// Fügt ein <see cref="MgmtPermissionGroupModel"/> hinzu.
        /// </summary>
        /// <param name="item">Das <see cref="MgmtPermissionGroupModel"/>.</param>
        protected override void Add(MgmtPermissionGroupModel item)
        {
            // Goes straight into the collection without a check for an existing group Id.
            Collection.Add(item);
        }

        #region • private fields

        private ObservableCollection<MgmtPermissionGroupModel> m_Collection;

        private MgmtPermissionGroupsModel m_Model;

        #endregion private fields
    }
}
