using System;
using System.Linq.Expressions;
using DevExpress.PivotGrid.ServerMode.Queryable;
using MelnoTec.SME.SharedTypes;
using System.Reflection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Helper class for server mode source linq queries' filter expression.
    /// </summary>
    /// <remarks>This class extends the default <see cref="EntityCriteriaHelper"/> with our own
    /// functions types.</remarks>
    internal class ERPEntityCriteriaHelper : EntityCriteriaHelper
    {
        /// <summary>
        /// The base constructor receives the assembly that calls this constructor, not this
        /// plugin's assembly.
        /// </summary>
        public ERPEntityCriteriaHelper() : base(Assembly.GetCallingAssembly())
        {
            // The base class uses this value; it is fixed for every instance.
            DateFirst = 5;
        }

        /// <summary>
        /// Contains the type of database functions container class.
        /// </summary>
        protected override Type DBFunctionsType => typeof(DbFunctions);

        /// <summary>
        /// Contains the supported SQL functions type.
        /// </summary>
        protected override Type SqlFunctionsType => typeof(SqlFunctions);
    }
}
