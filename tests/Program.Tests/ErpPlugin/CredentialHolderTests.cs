using MelnoTec.DMS.ClientPlugin.API.Credentials;
using MelnoTec.DMS.ClientPlugin.ERP;
using MelnoTec.ERP.Connection;
using Xunit;

namespace Program.Tests.ErpPlugin
{
    /// <summary>
    /// An ERP rights holder (ERPCredObject) as the plug-in hands it to the host's credential lists
    /// (ERPCredentialObjectWrapper): its kind picks the holder's icon (CredObjectTypeIconConverter) and sort group.
    /// </summary>
    public class CredentialHolderTests
    {
        [Theory]
        [InlineData(CredObjectType.User, CredentialObjectType.User)]
        [InlineData(CredObjectType.UserGroup, CredentialObjectType.UserGroup)]
        [InlineData(CredObjectType.Definition, CredentialObjectType.ERPDefinition)]
        [InlineData(CredObjectType.Authority, CredentialObjectType.Authority)]
        [InlineData(CredObjectType.OperatingRole, CredentialObjectType.OperatingRole)]
        public void AWrappedHolder_KeepsItsKind(CredObjectType erpType, CredentialObjectType expected)
        {
            var holder = new ERPCredentialObjectWrapper(new ERPCredObject { Id = "7", Name = "Einkauf", Type = erpType });

            Assert.Equal(expected, holder.Type);
        }
    }
}
