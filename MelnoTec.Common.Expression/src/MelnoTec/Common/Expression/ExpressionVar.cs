using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace MelnoTec.Common.Expression {
	/// <summary>
	/// Class that represents a variable in an expression
	/// 
	/// </summary>
	public class ExpressionVar : Expression {
		/// <summary>
		/// Name of the variable that holds the current item, for example inside where(...)
		/// </summary>
		public const string thisObject = "this";
		/// <summary>
		/// Name of the variable that holds the enclosing item and its own dataContext
		/// </summary>
		public const string dataContext = "dataContext";

		/// <summary>
		/// The name of the variable if applicable
		/// </summary>
		private string var;
		/// <summary>
		/// An expression used to evaluate the variable's name
		/// </summary>
		private Expression expr;
		/// <summary>
		/// Sub-variable accessor
		/// </summary>
		private ExpressionVar accessor;

		/// <summary>
		///  Constructs a new variable
		/// </summary>
		/// <param name="ctx">Expression context</param>
		/// <param name="start">Start position of the variable's name in the expression</param>
		/// <param name="length">Length of the variable's name</param>
		/// <param name="key">Name of the variable</param>
		public ExpressionVar(ExpressionContext ctx, int start, int length, string key)
			: base(ctx, start, length) {
			var = key;
		}

		public ExpressionVar(
			ExpressionContext ctx,
			int start, 
			int length, 
			string key,
			ExpressionVar accessor
		) : base(ctx, start, length) {
			this.var = key;
			this.accessor = accessor;
		}

		public ExpressionVar(
			ExpressionContext ctx,
			int start, 
			int length, 
			Expression key,
			ExpressionVar accessor
		) : base(ctx, start, length) {
			this.expr = key;
			this.accessor = accessor;
		}

/// <summary>
/// Evaluates the variable
/// </summary>
/// <param name="ctx">Evaluation context</param>
/// <returns>Value of the variable</returns>
		public override object Evaluate(EvaluationContext ctx) {
			object val;
			if (!string.IsNullOrEmpty(this.var)) {
				// The literal name "null" is reserved and yields null before any context lookup,
				// so a context variable called "null" is never read.
				if (this.var == "null") {
					return null;
				} else if (!ctx.TryGetVariable(this.var, out val)) {
					throw new ExpressionContextException(this.Context, string.Format("Variable {0} wasnt found!", this.var), this, this.Center);
				} else if (this.accessor == null) {
					return val;
				}
			} else {
				val = this.expr.Evaluate(ctx);
			}

			// Reached only with an accessor set or a name taken from an expression; an
			// expression-named variable without an accessor evaluates to the expression's
			// value.
			return this.accessor == null ? val : this.accessor.Evaluate(val, ctx);
		}

		public object Evaluate(object inObj, EvaluationContext ctx) {
			object val;
			if (!string.IsNullOrEmpty(this.var)) {
				try {
					// Errors from the lookup are rewrapped so the message carries this variable's
					// position in the expression.
					val = AccessObjectByKey(inObj, this.var);
				} catch (Exception e) {
					throw new ExpressionContextException(this.Context, e.Message, this, this.Center, e);
				}
			}
			else if(!(this.expr is IObjectEvaluation e)) {
				throw new ExpressionContextException(this.Context, "You cant access a variables child with " + this.expr?.ToString() + ". IObjectEvaluation expected.", this, this.Center);
			} else {
				val = e.Evaluate(inObj, ctx);
			}
			
			// As in the context-level Evaluate, the value is returned when there is no further
			// accessor.
			return this.accessor == null ? val : this.accessor.Evaluate(val, ctx);
		}

		/// <summary>
		/// Tries to retrieve the key from a given object
		/// </summary>
		/// <param name="obj">Object to access the key from</param>
		/// <param name="key">Key</param>
		/// <returns>Dictionary value, list item, Property or Field value; throws an ExpressionException if nothing was found</returns>
		public static object AccessObjectByKey(object obj, string key) {
			if (obj is IDictionary<string, object>) {
				if (((IDictionary<string, object>)obj).TryGetValue(key, out var val))
					return val;
			}
			else if(obj is IDictionary<string, string>) {
				if (((IDictionary<string, string>)obj).TryGetValue(key, out var val))
					return val;
			}
			else { // IDictionary<TKey, TValue>
				// Covers dictionaries with non-string keys: the text key is converted to each
				// IDictionary<,> key type and TryGetValue is called through reflection. A key that
				// does not convert is skipped silently.
				foreach ( var t in obj.GetType().GetInterfaces().Where(e => e.IsGenericType &&	e.GetGenericTypeDefinition() == typeof(IDictionary<,>)) ) {
					var argType = t.GetGenericArguments()[0];
					try {
						var keyCasted = Convert.ChangeType(key, argType);
						foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(e => e.Name == "TryGetValue") ) {
							var p = m.GetParameters();
							// Picks the TryGetValue whose first parameter is exactly the key type
							// and whose second is out, returning bool.
							if (p.Length == 2 && p[0].ParameterType == argType && p[1].IsOut && m.ReturnType == typeof(bool)) {
								var parms = new object[]{ keyCasted, null };
								if ((bool)m.Invoke(obj, parms))
									return parms[1];
							}
						}
					} catch { }
				}

				if (obj is IDictionary) {
					// IDictionary
					var dict = (IDictionary)obj;
					object keyCasted = key;
					if (dict.GetType().GetGenericArguments().Length > 0) {
						Type argType = dict.GetType().GetGenericArguments()[0];
						try {
							keyCasted = Convert.ChangeType(key, argType);
						} catch { keyCasted = obj; }
					}
					
					if (dict.Contains(keyCasted))
						return dict[keyCasted];
				}
				else if(obj is IEnumerable && int.TryParse(key, NumberStyles.Any, Thread.CurrentThread.CurrentCulture, out var index)) {
					// IEnumerable<T>
					if(index < 0)
						throw new ExpressionException("Can't access " + obj.GetType().Name + " with index "+index+". Index can't be less than 0.");
					
					// The sequence is fully enumerated on each access, so index 2 of a lazy
					// sequence runs it to the end.
					var vals = ((IEnumerable)obj).OfType<object>().ToArray();
					if(index >= vals.Length)
						throw new ExpressionException("Can't access " + obj.GetType().Name + " with index "+index+". Index out of bounds.");
					
					return vals[index];
				}
			}

			// A type reference exposes the public static members of the referenced type, including
			// inherited ones, rather than the members of the wrapper object.
			if(obj is ExpressionFunction.TypeReference typeRef) {
				// Static properties or fields
				var t = typeRef.Type;
				foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy)) {
					if (f.Name == key)
						return f.GetValue(obj);
				}

				foreach (var p in t.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy)) {
					if (p.Name == key)
						return p.GetValue(obj);
				}
			} 
			else {
				// Instance properties or fields
				var t = obj.GetType();
				// Fields are searched before properties; names match case-sensitively.
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public)) {
					if (f.Name == key)
						return f.GetValue(obj);
				}

				foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public)) {
					if (p.Name == key)
						return p.GetValue(obj, null);
				}
			}

			// Also reached when a dictionary or list lookup missed, since those branches fall
			// through here.
			throw new ExpressionException("Can't access " + obj.GetType().Name + " with " + key + ". No suitable property or field was found.");
		}

		/// <summary>
		/// Parses dotted variables like a.b into a chain of accessors
		/// </summary>
		/// <param name="e">Parse context</param>
		/// <param name="expr">Expression part</param>
		/// <param name="variables">Variables</param>
		/// <returns>Created variable expression</returns>
		internal static ExpressionVar BuildVariable(ExpressionContext e, TrackedString expr, ref Dictionary<string, Expression> variables)
		{
			// Splits only at the first dot; the rest recurses, so "a.b.c" becomes a, then b, then
			// c.
			int dot = expr.IndexOfChar('.');
			// Rejects names like ".a" or "a." that would leave an empty segment.
			if (dot == 0 || dot == expr.Length() - 1)
				throw new ExpressionContextException(e, string.Format("Invalid variable name {0}!", expr), null, expr.GetOriginalIndex(dot));

			int start = expr.GetOriginalIndex(0);
			if (dot > 0) {
				var name = expr.Slice(0, dot);
				var exprRight = expr.SliceFrom(dot + 1);
				// A segment that names a known sub-expression is evaluated from that expression
				// instead of looked up by name.
				if (variables.TryGetValue(name.AsText(), out Expression subeVar))
					return new ExpressionVar(e, subeVar.Start, subeVar.Length, subeVar, BuildVariable(e, exprRight, ref variables));
				
				// Length spans original text: for "ab.c" starting at 10, it is 11 + 1 - 10 = 2.
				return new ExpressionVar(e, start, name.GetOriginalIndex(name.Length() - 1) + 1 - start, name.AsText(), BuildVariable(e, exprRight, ref variables));
			}

			if (variables.TryGetValue(expr.AsText(), out Expression subVar))
				return new ExpressionVar(e, subVar.Start, subVar.Length, subVar, null);

			return new ExpressionVar(e, start, expr.GetOriginalIndex(expr.Length() - 1) + 1 - start, expr.AsText());
		}
	}
}
