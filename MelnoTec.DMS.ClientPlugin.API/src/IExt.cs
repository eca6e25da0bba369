using System;
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.API
{
	public enum ExtActionDataType
	{
		/// <summary>
		/// Single-line and multi-line text are distinct types so that the host can choose the right
		/// editor.
		/// </summary>
		TextLine, //single line text
		Text, //multi line text
		Date,
		// Names the ERP plug-in (026) uses (the same as the members above, then new ones)
		String = TextLine, Number = 3, CheckBox = 4, Blob = 5, Lookup = 6,
		Integer = 7, Double = 8, // the desktop client's (017) whole and decimal numbers
	}

	public interface IExtActionFieldInfo
	{
		string FieldName { get; }
		string DisplayName { get; }
		ExtActionDataType Type { get; }
	}

	public interface IExtActionFileData
	{
		/// <summary>
		/// SourceId links each input to its entry in the returned IExtActionFileDataReturn.
		/// </summary>
		string SourceId { get; }
		string SourceFile { get; }
		string FileName { get; }
	}

	public interface IExtActionMainFileData : IExtActionFileData
	{
		Dictionary<string, string> FieldData { get; }
		IExtActionFileData[] SubFiles { get; }
	}

	public interface IExtActionFileDataReturn
	{
		string SourceId { get; }
		string FileLink { get; }
		string FileId { get; }
	}

	/// <summary>
	/// SubFiles mirrors the input SubFiles of IExtActionMainFileData.
	/// </summary>
	public interface IExtActionMainFileDataReturn : IExtActionFileDataReturn
	{
		IExtActionFileDataReturn[] SubFiles { get; }
	}

	public interface IExtAction
	{
		/// <summary>
		/// Each returned entry is matched to its input by SourceId.
		/// </summary>
		IExtActionMainFileDataReturn[] PerformFileAction(IParentWindow pwin, IExtActionMainFileData[] files);
	}
}
