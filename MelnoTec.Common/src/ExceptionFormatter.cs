/*
 * Renders an exception and its chain of inner exceptions as text. For each level it writes the
 * type, the HResult in hex and the message, then extra content from callbacks keyed by exception
 * type, then the stack trace. Deeper levels are indented by two spaces per level and prefixed with
 * "-->". Compact mode uses the exception's own StackTrace text instead of formatting each frame
 * through FrameFormatter.
 */
using System;
using System.Globalization;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Wrapper class for the <see
/// cref="System.Exception"/> class encapsulating exception
/// information to implement an enhanced custom ToString behaviour.
/// </summary>
internal sealed class ExceptionFormatter
{
	/// <summary>
	/// Exception to provide an enhanced ToString method.
	/// </summary>
	private readonly Exception _exc;
	/// <summary>
	/// Maps an exception type to a callback that appends lines of extra content; a false return
	/// stops the walk to base types.
	/// </summary>
	private IDictionary<Type, Func<StringBuilder, Exception, bool>> _contentFunctions = new Dictionary<Type, Func<StringBuilder, Exception, bool>>();
	private bool _reduceStackTrace;

	public ExceptionFormatter(Exception p_exc) {
		_exc = p_exc;
	}

	/// <summary>
	/// A null map becomes an empty one, so lookups never need a null check.
	/// </summary>
	public ExceptionFormatter(Exception p_exc, IDictionary<Type, Func<StringBuilder, Exception, bool>> contentFunctions) : this(p_exc) {
		_contentFunctions = contentFunctions ?? new Dictionary<Type, Func<StringBuilder, Exception, bool>>();
	}

	public Exception GetException() {
		return _exc;
	}

	public bool IsCompactMode() {
		return _reduceStackTrace;
	}

	public void SetCompactMode(bool reduced) {
		_reduceStackTrace = reduced;
	}

	public override string ToString() {
		// build the result
		string result = string.Empty;
		// Level 0 has no indent, level 1 has two spaces, and so on.
		int nestingLevel = 0; // for indentation
		for (Exception currentException = GetException(); currentException != null;
			currentException = currentException.InnerException) {
			string indent = string.Empty;
			indent = indent.PadRight(nestingLevel * 2, ' ');
			if (nestingLevel > 0) {
				result += "-->";
			}
			result += GetExceptionContent(indent, currentException);
			// A failing stack trace drops only this level's trace; the walk down the chain
			// continues.
			try {
				result += GetStackTraceContent(currentException, indent);
			}
			catch (Exception) {
				// ignore unknown exceptions without successfully
				// retrieved stackframe
			}
			++nestingLevel;
		}
		return result;
	}

	private string GetExceptionContent(string indent, Exception exception) {
		string result = indent + exception.GetType().ToString() + string.Format("(0x{0:X})", exception.HResult) + exception.Message + "\n";
		StringBuilder contentBuilder = new StringBuilder();
		// Walks from the runtime type up through its bases, most derived first, and stops after
		// Exception itself; for example, ArgumentNullException visits ArgumentNullException,
		// ArgumentException, SystemException and Exception.
		for (Type type = exception.GetType(); type != null; type = type.BaseType) {
			Func<StringBuilder, Exception, bool> func;
			if (_contentFunctions.TryGetValue(type, out func) && !func(contentBuilder, exception)) {
				break;
			}
			if ((type.BaseType == null) || !typeof(Exception).IsAssignableFrom(type.BaseType)) {
				break;
			}
		}
		if (contentBuilder.Length > 0) {
			// Example: collected lines a and b at a two-space indent become " {  a,  b}" followed
			// by a newline.
			result += " {" + indent + string.Join("," + indent, contentBuilder.ToString().TrimEnd('\n').Split('\n')) + "}\n";
		}
		return result;
	}

	private string GetStackTraceContent(Exception exception, string indent) {
		// Full mode formats each frame with file info through FrameFormatter and skips frames that
		// yield blank text.
		if (!_reduceStackTrace) {
			StackTrace stackTrace = new StackTrace(exception, true);
			bool firstLine = true;
			StringBuilder result = new StringBuilder(255);
			for (int i = 0; i < stackTrace.FrameCount; i++) {
				string line = FrameFormatter.Format(stackTrace.GetFrame(i), true);
				if (!string.IsNullOrWhiteSpace(line)) {
					if (firstLine) {
						firstLine = false;
					}
					else {
						result.Append(Environment.NewLine);
					}
					result.AppendFormat(CultureInfo.InvariantCulture, indent + "   at {0}", line);
				}
			}
			result.Append(Environment.NewLine);
			return result.ToString();
		}
		else if (indent?.Length > 0) {
			string[] lines = exception.StackTrace.Split('\n');
			for (int i = 0; i < lines.Length; i++) {
				lines[i] = indent + lines[i];
			}
			return string.Join(",", lines) + Environment.NewLine;
		}
		else {
			// At the top level in compact mode, the text is returned unchanged.
			return exception.StackTrace;
		}
	}
}
