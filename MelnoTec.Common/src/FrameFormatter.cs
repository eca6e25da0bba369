using System;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;
using System.Security;
using System.Text;

/// <summary>
/// Wrapper class for the <see
/// cref="System.Diagnostics.StackFrame"/> class encapsulating StackFrame
/// information to implement custom ToString behaviour.
/// </summary>
internal sealed class FrameFormatter
{
	/// <summary>
	/// StackFrame whose information will be returned by the ToString
	/// method.
	/// </summary>
	private StackFrame sf = null;
	/// <summary>
	/// Whether or not to include filename and linenumber information
	/// for the respective StackFrame.
	/// </summary>
	private bool fileInfo = false;

	/// <summary>
	/// Using this constructor, the ToString method returns the StackFrame
	/// string without source-file information (filename, linenumber).
	/// </summary>
	/// <param name="p_frame">StackFrame</param>
	public FrameFormatter(StackFrame p_frame) {
		sf = p_frame;
	}

	/// <summary>
	/// Using this constructor, it is possible to specify whether or not
	/// to include source file information in the StackFrame's ToString
	/// output.
	/// </summary>
	/// <param name="p_frame">StackFrame</param>
	/// <param name="p_includeFileInfo">
	/// Specify true to include filename and linenumber information in
	/// the StackFrame's ToString output, false otherwise.
	/// </param>
	public FrameFormatter(StackFrame p_frame, bool p_includeFileInfo)
		: this(p_frame) {
		SetIncludeFileInfo(p_includeFileInfo);
	}

	/// <summary>
	/// Returns whether or not file and linenumber info is included in the
	/// StackFrame's ToString output.
	/// </summary>
	public bool GetIncludeFileInfo() {
		return fileInfo;
	}

	/// <summary>
	/// Sets whether or not to include file and linenumber info in the
	/// StackFrame's ToString output.
	/// </summary>
	public void SetIncludeFileInfo(bool value) {
		fileInfo = value;
	}

	/// <summary>
	/// Returns the C#-style string of the given StackFrame, or an empty
	/// string if it cannot be built.
	/// </summary>
	/// <param name="p_frame">StackFrame</param>
	/// <param name="p_includeFileInfo">
	/// Specify true to include filename and linenumber information.
	/// </param>
	public static string Format(StackFrame p_frame, bool p_includeFileInfo) {
		try {
			return new FrameFormatter(p_frame, p_includeFileInfo).ToString();
		} catch {
			return String.Empty;
		}
	}

	/// <summary>
	/// Overridden ToString method returning in C#-style the StackFrame's
	/// source method along with parameter types and names.
	/// </summary>
	/// <returns>
	/// StackFrame information as string in C#-style.
	/// </returns>
	public override string ToString() {
		MethodBase method = (sf != null) ? sf.GetMethod() : null;
		if (method == null) return String.Empty;

		StringBuilder methodName;
		methodName = new StringBuilder();

		Type drtInv = method.DeclaringType;
		if (drtInv != null) {
			methodName.Append(drtInv.FullName.Replace('+', '.'));
			methodName.Append(Type.Delimiter);
		}

		methodName.Append(method.Name);
		if (method is MethodInfo && ((MethodInfo)method).IsGenericMethod) {
			Type[] genericTypes = ((MethodInfo)method).GetGenericArguments();
			methodName.Append('<');
			bool firstIteration = true;
			for (int j = 0; j < genericTypes.Length; j++) {
				if (!firstIteration) {
					methodName.Append(',');
				} else {
					firstIteration = false;
				}
				methodName.Append(genericTypes[j].Name);
			}
			methodName.Append('>');
		}

		methodName.Append('(');
		ParameterInfo[] methodParameters = method.GetParameters();
		bool firstParameter = true;
		for (int i = 0; i < methodParameters.Length; i++) {
			if (!firstParameter) {
				methodName.Append(", ");
			} else {
				firstParameter = false;
			}

			string typeName = "<UnknownType>";
			if (methodParameters[i].ParameterType != null) {
				typeName = methodParameters[i].ParameterType.Name;
			}
			methodName.Append(typeName + " " + methodParameters[i].Name);
		}
		methodName.Append(')');

		// source info
		if (fileInfo && sf.GetILOffset() != -1) {
			string fileName = null;
			try {
				fileName = sf.GetFileName();
			} catch (SecurityException) {
				// If the demand for displaying filename fails, then it won't
				// be available in the StackFrame.  This is okay.
			}

			if (fileName != null) {
				methodName.Append(' ');
				methodName.AppendFormat(CultureInfo.InvariantCulture, "in {0}:line {1}", fileName, sf.GetFileLineNumber());
			} else {
				methodName.Append(' ');

				methodName.AppendFormat(CultureInfo.InvariantCulture, "at IL offset {0}, token {1} in {2}", sf.GetILOffset(), method.MetadataToken, method.Module.Assembly.GetName().Name);
			}
		}

		return methodName.ToString();
	}
}
