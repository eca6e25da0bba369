/*
 * Holds one permission setting for a DMS entity as a bindable object. Each getter and setter pass
 * the same key string, equal to the property name, to BindableClass, so a renamed property must
 * keep both strings in step. Clone hands the whole object to the connection's mapper, mapping it
 * onto its own type.
 */
namespace MelnoTec.ERP.Connection
{
    public class MgmtDMSPermissionConfig : BindableClass
    {
        public int Id { get { return GetProperty<int>("Id"); } set { SetProperty(value, "Id"); } }
        public MgmtDMSConfigEntityType EntityType { get { return GetProperty<MgmtDMSConfigEntityType>("EntityType"); } set { SetProperty(value, "EntityType"); } }
        public string Entity { get { return GetProperty<string>("Entity"); } set { SetProperty(value, "Entity"); } }
        /// <summary>
        /// Allow, Deny and Inheritable are three independent arrays; nothing here keeps one
        /// credential from appearing in more than one of them.
        /// </summary>
        public DMSCredential[] Allow { get { return GetProperty<DMSCredential[]>("Allow"); } set { SetProperty(value, "Allow"); } }
        public DMSCredential[] Deny { get { return GetProperty<DMSCredential[]>("Deny"); } set { SetProperty(value, "Deny"); } }
        public DMSCredential[] Inheritable { get { return GetProperty<DMSCredential[]>("Inheritable"); } set { SetProperty(value, "Inheritable"); } }
        public string ExtendedConfiguration { get { return GetProperty<string>("ExtendedConfiguration"); } set { SetProperty(value, "ExtendedConfiguration"); } }
        public MgmtChangeState State { get { return GetProperty<MgmtChangeState>("State"); } set { SetProperty(value, "State"); } }

        /// <summary>
        /// Needs an ERPConnection because the result comes from its MapTo, with source and target
        /// type both MgmtDMSPermissionConfig and the second argument passed as false.
        /// </summary>
        public MgmtDMSPermissionConfig Clone(ERPConnection conn)
        {
            return conn.MapTo<MgmtDMSPermissionConfig, MgmtDMSPermissionConfig>(this, false);
        }
    }
}
