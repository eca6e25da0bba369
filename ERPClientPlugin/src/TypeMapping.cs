/*
 * Holds one Mapper built in the static constructor from a fixed list of eighteen type mappers, and
 * exposes MapTo as an extension shorthand for it. Only this class can set the configuration and
 * mapper, and they are created once per process.
 */
using System.Web;
using MelnoTec.DMS.ClientPlugin.ERP.Mapping;
using MelnoTec.ERP.Connection;
using MelnoTec.Mapping.Abstractions;
using MelnoTec.Mapping.Concrete;
using MelnoTec.SME.GUI;
using DevExpress.Data;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.PivotGrid;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP;

internal static class TypeMapping
{
	public static ITypeMapper[] Configuration { get; private set; }

	public static IMapper Mapper { get; private set; }

	static TypeMapping()
	{
		// Mapper is built only from this array, so a new source/target mapping needs its mapper
		// added here.
		Configuration = new ITypeMapper[18]
		{
			new SortOrderColumnSortOrderMapper(),
			new SortOrderColumnSortOrderMapper1(),
			new DoubleGridColumnWidthMapper(),
			new DoubleGridColumnWidthMapper1(),
			new CredObjectTypeMapper(),
			new CredObjectMapper(),
			new CredObjectMapper1(),
			new CredObjectMapper2(),
			new CredentialObjectTypeMapper(),
			new DatevProLedgerMapper(),
			new FileDataInfoCloneMapper(),
			new FieldDataCloneMapper(),
			new GroupDataCloneMapper(),
			new MgmtDialogFieldConfigMapper(),
			new MgmtScanConfigMapper(),
			new MgmtScanProfileFieldAssignmentMapper(),
			new ERPViewConfigurationMapper(),
			new ERPViewSummaryConfigurationCloneMapper()
		};
		Mapper = new Mapper(Configuration);
	}

	/// <summary>
	/// T cannot be inferred from the argument, so both type arguments must be written out, as in
	/// obj.MapTo&lt;SourceType, TargetType&gt;().
	/// </summary>
	public static T MapTo<TSource, T>(this TSource obj)
	{
		return Mapper.Map<TSource, T>(obj);
	}
}
