/*
 * Resolves and stores variables for expression evaluation across three layers: a stack of pushed
 * scopes, the per-instance vars given at construction, and one static global table shared by every
 * instance. Lookups try the innermost pushed scope first, then the instance vars, then the
 * globals, and the first hit wins; enumeration uses the same precedence. Callers bracket nested
 * scopes with PushContext and PopContext. SetThis needs a pushed scope because it records 'this'
 * and a derived dataContext in the top one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.Common.Expression
{
    public class EvaluationContext: IEnumerable<KeyValuePair<string, object>>
    {
        public EvaluationContext(EvaluationVars vars)
        {
            _vars = vars;
        }
        private EvaluationVars _vars;

        /// <summary>
        /// Static, so every EvaluationContext in the process reads the same globals. The indexer
        /// never writes here, so they change only through GlobalVars.
        /// </summary>
        private static EvaluationVars _globals = new EvaluationVars();
        public static EvaluationVars GlobalVars
        {
            get { return _globals; }
        }

        public void PushContext()
        {
            _contexts.Push(new EvaluationVars());
        }

        /// <summary>
        /// Throws ExpressionException on an empty stack rather than letting Stack.Pop raise
        /// InvalidOperationException.
        /// </summary>
        public void PopContext()
        {
            if (_contexts.Count > 0)
            {
                _contexts.Pop();
            }
            else
            {
                throw new ExpressionException("No evaluation context on stack.");
            }
        }
        
        /// <summary>
        /// True if the name exists in any layer, including globals. DefineVariable uses this to
        /// refuse shadowing as well as redefinition.
        /// </summary>
        internal bool IsDefined(string var)
        {
            if (_vars.ContainsKey(var) || _globals.ContainsKey(var))
            {
                return true;
            }
            return _contexts.Any(e => e.ContainsKey(var));
        }

        /// <summary>
        /// Stack enumeration runs from the most recently pushed scope down, so an inner binding
        /// hides outer ones. 'this' is checked only after every pushed scope misses it; it is then
        /// answered by a merged table rather than looked up in the instance vars or globals.
        /// </summary>
        internal bool TryGetVariable(string var, out object value)
        {
            foreach(EvaluationVars vars in _contexts)
            {
                if (vars.TryGetValue(var, out value))
                {
                    return true;
                }
            }
            if (var == ExpressionVar.thisObject)
            {
                value = this.GetThisIncludingParentContexts();
                return true;
            }
            if (_vars.TryGetValue(var, out value))
            {
                return true;
            }
            if (_globals.TryGetValue(var, out value))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Because IsDefined covers every layer, a name already in the globals or an outer scope
        /// cannot be defined again. The write goes through the indexer, which puts a new name in
        /// the top pushed scope, or in the instance vars when none is pushed.
        /// </summary>
        internal void DefineVariable(string var, object value)
        {
            if (IsDefined(var))
            {
                throw new ExpressionException("Variable '" + var + "' is already defined.");
            }
            this[var] = value;
        }


        /// <summary>
        /// Writes the name into the innermost pushed context, so it shadows the same name in outer
        /// scopes and is gone when that context is popped.
        /// </summary>
        internal void SetLocalVariable(string var, object value)
        {
            _contexts.First()[var] = value;
        }

        /// <summary>
        /// Requires at least one pushed scope. The top scope keeps its dataContext if it already
        /// has one. Otherwise dataContext comes from the nearest outer scope that holds both 'this'
        /// and dataContext, wrapped in a new table with just those two entries. If no such scope
        /// exists, it is built by GetThisIncludingParentContexts.
        /// </summary>
        public void SetThis(object obj)
        {
            if (_contexts.Count == 0)
            {
                throw new ExpressionException("No context stack defined.");
            }

            // Store this
            _contexts.First()[ExpressionVar.thisObject] = obj;

            // Store datacontext
            if (_contexts.First().ContainsKey(ExpressionVar.dataContext) == false)
            {
                // Skip(1) excludes the top scope, which already holds the new 'this' but lacks
                // dataContext.
                EvaluationVars parentVars = _contexts.Skip(1).FirstOrDefault(e => e.ContainsKey(ExpressionVar.thisObject) && e.ContainsKey(ExpressionVar.dataContext));
                if (parentVars != null)
                {
                    EvaluationVars vars = new EvaluationVars();
                    vars[ExpressionVar.thisObject] = parentVars[ExpressionVar.thisObject];
                    vars[ExpressionVar.dataContext] = parentVars[ExpressionVar.dataContext];
                    _contexts.First()[ExpressionVar.dataContext] = vars;
                }
                else
                {
                    // Runs after 'this' has been stored in the top scope, so the merged view
                    // starts below the outermost scope that holds 'this'.
                    _contexts.First()[ExpressionVar.dataContext] = GetThisIncludingParentContexts();
                }
            }
        }

        /// <summary>
        /// Builds a flat copy of the visible names to stand for 'this'. The loop keeps the highest
        /// stack index holding 'this', which is the outermost such scope. Only the scopes beyond
        /// it, plus the instance vars and globals, are merged. Example: stack top-to-bottom
        /// [A{this}, B, C{this}, D] gives next = 3, so D, the instance vars and the globals are
        /// merged. GroupBy keeps the first entry per key, so earlier layers win on duplicates.
        /// </summary>
        private EvaluationVars GetThisIncludingParentContexts()
        {
            if (_contexts.Count == 0)
            {
                // With no pushed scope, instance vars take precedence over globals of the same
                // name.
                return new EvaluationVars(
                    new[] { _vars, _globals }
                        .SelectMany(e => e)
                        .GroupBy(e => e.Key)
                        .Select(e => e.First()).ToDictionary(e => e.Key, e => e.Value));
            }

            int next = 0;
            var list = _contexts.ToArray();
            for(int i=0; i<list.Length; i++)
            {
                if (list[i].ContainsKey(ExpressionVar.thisObject))
                {
                    next = i + 1;
                }
            }

            return new EvaluationVars(
                _contexts.Skip(next).Concat(new[] { _vars, _globals })
                    .SelectMany(e => e)
                    .GroupBy(e => e.Key)
                    .Select(e => e.First()).ToDictionary(e => e.Key, e => e.Value));
        }

        /// <summary>
        /// The top of the stack is the innermost scope; First() and enumeration both start there.
        /// </summary>
        private Stack<EvaluationVars> _contexts = new Stack<EvaluationVars>();

        private List<string> _includePaths = new List<string>();
        public List<string> IncludePaths { get { return _includePaths; } }

        /// <summary>
        /// Reading throws ExpressionException for an unknown name instead of returning null, so a
        /// variable bound to null stays distinct from an undefined one.
        /// </summary>
        internal object this[string var]
        {
            get
            {
                object value;
                if (!TryGetVariable(var, out value))
                {
                    throw new ExpressionException(String.Format("Variable '{0}' not defined.", var));
                }
                return value;
            }
            set
            {
                // An existing binding in a pushed scope is overwritten in place, even in an outer
                // scope. When scopes are pushed, a name found only in the instance vars or globals
                // is not updated: the write lands in the top scope and shadows it.
                EvaluationVars vars = _contexts.FirstOrDefault(e => e.ContainsKey(var));
                if (vars == null)
                {
                    if (_contexts.Count == 0)
                    {
                        vars = _vars;
                    }
                    else
                    {
                        // Here 'this' and dataContext are found in no pushed scope. They may only
                        // be created through SetThis, not by a plain write into the top scope.
                        vars = _contexts.First();
                        if (var == ExpressionVar.thisObject)
                        {
                            throw new ExpressionException("'this' cannot be modified within a blank-context.");
                        }
                        if (var == ExpressionVar.dataContext)
                        {
                            throw new ExpressionException("'dataContext' cannot be modified within a blank-context.");
                        }
                    }
                }
                vars[var] = value;
            }
        }
        
        /// <summary>
        /// Only stored and returned by this class, never read by it.
        /// </summary>
        private bool _strictMode = false;

        internal bool GetStrictMode()
        {
            return _strictMode;
        }

        internal void SetStrictMode(bool value)
        {
            _strictMode = value;
        }

        #region IEnumerable<KeyValuePair<string,object>> Members

        /// <summary>
        /// Yields each visible name once, with the value a lookup would find in the pushed scopes,
        /// instance vars or globals. Unlike TryGetVariable, it never synthesizes 'this'.
        /// </summary>
        IEnumerator<KeyValuePair<string, object>> IEnumerable<KeyValuePair<string, object>>.GetEnumerator()
        {
            return _contexts
                .Concat(new[] { _vars, _globals })
                .SelectMany(e => e)
                .GroupBy(e => e.Key)
                .Select(e => e.First())
                .GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Same sequence as the generic enumerator, for non-generic callers.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _contexts
                .Concat(new[] { _vars, _globals })
                .SelectMany(e => e)
                .GroupBy(e => e.Key)
                .Select(e => e.First())
                .GetEnumerator();
        }

        #endregion
    }
}
