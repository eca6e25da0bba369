/*
 * Pair of model types configuring a column and, optionally, its dialog.
 */
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP;

internal class TypeInformation
{
	public Type DialogConfigModelType { get; set; }

	public Type ColumnConfigModelType { get; set; }
}
