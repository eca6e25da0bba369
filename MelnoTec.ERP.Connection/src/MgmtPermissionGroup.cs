/*
 * Describes a permission group as a bindable object whose properties each read and write a value
 * kept in BindableClass under the property's own name. The group bundles its rules, an optional
 * table id with a list of column ids, and an array of credential objects. Clone produces its
 * result through the connection's mapper.
 */
namespace MelnoTec.ERP.Connection
{
    public class MgmtPermissionGroup : BindableClass
    {
        public int Id { get { return GetProperty<int>("Id"); } set { SetProperty(value, "Id"); } }
        public string Name { get { return GetProperty<string>("Name"); } set { SetProperty(value, "Name"); } }
        public string DisplayName { get { return GetProperty<string>("DisplayName"); } set { SetProperty(value, "DisplayName"); } }
        public string Description { get { return GetProperty<string>("Description"); } set { SetProperty(value, "Description"); } }
        public MgmtPermissionRule[] Rules { get { return GetProperty<MgmtPermissionRule[]>("Rules"); } set { SetProperty(value, "Rules"); } }
        /// <summary>
        /// TableId is nullable, so a group can carry no table id at all; TableColumns holds plain
        /// int ids, and nothing here checks them against TableId.
        /// </summary>
        public int? TableId { get { return GetProperty<int?>("TableId"); } set { SetProperty(value, "TableId"); } }
        public int[] TableColumns { get { return GetProperty<int[]>("TableColumns"); } set { SetProperty(value, "TableColumns"); } }
        public ERPCredObject[] Objects { get { return GetProperty<ERPCredObject[]>("Objects"); } set { SetProperty(value, "Objects"); } }
        public MgmtChangeState State { get { return GetProperty<MgmtChangeState>("State"); } set { SetProperty(value, "State"); } }

        /// <summary>
        /// Works the same way as MgmtDMSPermissionConfig.Clone: conn.MapTo maps this type onto
        /// itself, with false as the second argument.
        /// </summary>
        public MgmtPermissionGroup Clone(ERPConnection conn)
        {
            return conn.MapTo<MgmtPermissionGroup, MgmtPermissionGroup>(this, false);
        }
    }
}
