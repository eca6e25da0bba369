/*
 * Names the kinds of entity, expression or key a DMS configuration entry can refer to. They are
 * numbered 0 to 18 with no gaps and no shared values.
 */
using System;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    internal enum MgmtDMSConfigEntityType 
    {
        CurrentEntity = 0,
        EntityId = 1,
        UserExpr = 2,
        GroupExpr = 3,
        VirtualGroupExpr = 4,
        // Names the ERP plug-in uses
        DMSKey = 5, PAVKey = 6, Parameter = 7, PAV = 8, Boolean = 9, Credential = 10, FileExpression = 11,
        /// <summary>
        /// Values 12 to 14 continue the run that starts at 5 on the line above.
        /// </summary>
        DocumentTypeExpression = 12, FolderExpression = 13, VirtualGroup = 14,
        // Names the ERP plug-in uses
        TableQuery = 15, StoredProcedure = 16, Expression = 17, Entity = 18,
    }
}
