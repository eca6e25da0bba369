using System.Diagnostics;
using System.Linq;

/// <summary>
/// Describes a call site: the method, the arguments it was called with and
/// the source position, taken from a stack frame.
/// </summary>
internal sealed class CallSiteInfo
{
	/// <summary>
	/// The method info.
	/// </summary>
	private System.Reflection.MemberInfo _meth;
	/// <summary>
	/// The arguments the method was called with.
	/// </summary>
	private object[] _args;
	/// <summary>
	/// The source file name.
	/// </summary>
	private string _fileName;
	/// <summary>
	/// The source file line number.
	/// </summary>
	private int _lineNumber;
	/// <summary>
	/// The error message when method and file info could not be retrieved.
	/// </summary>
	private string _error;

	/// <summary>
	/// Creates a new <see cref="CallSiteInfo"/>.
	/// </summary>
	/// <param name="frame">The current <see cref="StackFrame">call stack frame</see>.</param>
	/// <param name="args">The arguments the method was called with.</param>
	public CallSiteInfo(StackFrame frame, params object[] args) {
		// Frame parsing failures are caught so construction never throws; the message is kept and
		// shown by ToString in place of the method name.
		try {
			ParseFrame(frame);
		} catch (System.Exception ex) {
			_meth = null;
			_error = ex.Message;
		}
		// A null argument array becomes empty, so ToString prints "()" for it.
		_args = args ?? System.Array.Empty<object>();
	}

	/// <summary>
	/// Parses the method information and the source file information given
	/// by the <paramref name="frame"/>.
	/// </summary>
	/// <param name="frame">The current <see cref="StackFrame">call stack frame</see>.</param>
	private void ParseFrame(StackFrame frame) {
		_meth = frame != null ? frame.GetMethod() : null;
		// An empty file name, as when the frame has no source information, makes ToString omit the
		// " file:line" suffix.
		_fileName = (frame != null ? frame.GetFileName() : null) ?? string.Empty;
		// -1 is used only when there is no frame at all.
		_lineNumber = frame != null ? frame.GetFileLineNumber() : -1;
	}

	/// <summary>
	/// Returns a string representing this invocation.
	/// </summary>
	/// <returns>A string representing this invocation.</returns>
	public override string ToString() {
		// Produces for example "  at Foo.Bar(1,null) Foo.cs:12", or "  at Foo.Bar [error:
		// msg](...)" when an error was recorded.
		System.Text.StringBuilder builder = new System.Text.StringBuilder("  at ");
		string error = _error;
		if (_meth != null) {
			try {
				// DeclaringType is null for methods that belong to no type.
				builder.Append(_meth.DeclaringType?.Name ?? "null");
				builder.Append('.');
				builder.Append(_meth.Name);
			} catch (System.Exception ex) {
				// This error replaces the constructor's one for this output only; _error itself is
				// left unchanged.
				error = ex.Message;
			}
		}
		if (!string.IsNullOrEmpty(error)) {
			builder.Append(" [");
			builder.Append("error: ");
			builder.Append(error);
			builder.Append("]");
		}
		builder.Append('(');
		var strArgs = _args?.Select(a => a == null ? "null" : a.ToString())
							?? Enumerable.Empty<string>();
		builder.Append(string.Join(",", strArgs));
		builder.Append(')');
		if (!string.IsNullOrEmpty(_fileName)) {
			builder.Append(' ');
			builder.Append(_fileName);
			builder.Append(':');
			builder.Append(_lineNumber);
		}
		return builder.ToString();
	}
}
