/*
 * Provides the named functions of an expression language, and picks a method by reflection when an
 * expression calls a member on an object. Two static tables map name patterns to registrations:
 * plain functions get arguments that are already evaluated, evaluate-functions get the argument
 * expressions and the context so they can defer or guard evaluation, and Linq-style functions get
 * a collection and evaluate their argument once per element. Evaluate(ctx) looks the operation up
 * in the plain table and checks how many arguments it has. Evaluate(obj, ctx) tries the Linq table
 * for collections and otherwise scores the public overloads in Resolve. TypeFromName and Resolve
 * also serve the type, convert and new functions, and both Evaluate methods report failures as
 * ExpressionContextException positioned near the middle of the operation name.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace MelnoTec.Common.Expression {

  public class ExpressionFunction : Expression, IObjectEvaluation {

    /// <summary>
    /// Plain functions receive every argument already evaluated, in order, so they cannot control
    /// when or whether an argument is evaluated.
    /// </summary>
    public delegate object FunctionDelegate(object[] param);
    /// <summary>
    /// Evaluate-functions receive the unevaluated argument expressions and the context, which lets
    /// them evaluate lazily, under changed settings, or inside their own try block.
    /// </summary>
    public delegate object FunctionEvaluateDelegate(Expression[] param, EvaluationContext ctx);
    /// <summary>
    /// Linq-style functions receive the target collection plus the raw argument expressions, so
    /// they can re-evaluate an argument once per element.
    /// </summary>
    public delegate object LinqFunctionEvaluateDelegate(IEnumerable e, Expression[] param, EvaluationContext ctx);

    /// <summary>
    /// Static and shared by every instance. Keys are name patterns such as "^substr$", and each
    /// value holds either a plain or an evaluate delegate.
    /// </summary>
    static Dictionary<string, FunctionRegistration> FunctionList = new Dictionary<string, FunctionRegistration>();
    /// <summary>
    /// Kept apart from FunctionList because these entries are reached only through the member-call
    /// path, Evaluate(obj, ctx), and only when the target is an IEnumerable.
    /// </summary>
    static Dictionary<string, FunctionRegistration> LinqFunctionList = new Dictionary<string, FunctionRegistration>();

    /// <summary>
    /// The name as written in the expression. It is matched against the registered patterns and is
    /// also used to compute error positions.
    /// </summary>
    string Operation;
    /// <summary>
    /// Argument expressions in call order. Their count is checked against MinParams and MaxParams
    /// before any function runs.
    /// </summary>
    Expression[] param;

    /// <summary>
    /// Registers the built-in functions once per type. The names are anchored with ^ and $, so the
    /// pattern fallback in FindFunction only matches the whole operation name. The two numbers on
    /// each line are the minimum and maximum number of arguments that Evaluate accepts;
    /// int.MaxValue means there is no upper limit.
    /// </summary>
    static ExpressionFunction() {

      // call needs at least the format string; every further argument becomes a format argument.
      RegisterFunction("^call$",                       new FunctionDelegate(Call)                , 1, int.MaxValue );
      // language and ifempty use the evaluate form, because their arguments must not be evaluated
      // up front.
      RegisterFunction("^language$",                   new FunctionEvaluateDelegate(Language)    , 2, 2            );
      RegisterFunction("^substr$",                     new FunctionDelegate(Substring)           , 2, 3            );
      RegisterFunction("^lpad$",                       new FunctionDelegate(PadLeft)             , 2, 3            );
      RegisterFunction("^rpad$",                       new FunctionDelegate(PadRight)            , 2, 3            );
      RegisterFunction("^trim$",                       new FunctionDelegate(Trim)                , 1, 1            );
      RegisterFunction("^lower$",                      new FunctionDelegate(Lower)               , 1, 1            );
      RegisterFunction("^upper$",                      new FunctionDelegate(Upper)               , 1, 1            );
      RegisterFunction("^replace$",                    new FunctionDelegate(Replace)             , 3, 3            );
      RegisterFunction("^ifempty$",                    new FunctionEvaluateDelegate(IfEmpty)     , 1, 2            );
      RegisterFunction("^now$",                        new FunctionDelegate(Now)                 , 0, 2            );

      RegisterFunction("^join$",                       new FunctionDelegate(Join)                , 2, 2            );
      RegisterFunction("^split$",                      new FunctionDelegate(Split)               , 2, 2            );

      RegisterFunction("^showcontext$",                new FunctionEvaluateDelegate(ShowContext) , 0, 1            );

      RegisterFunction("^newguid$",                    new FunctionDelegate(Guid)                , 0, 0            );

      RegisterFunction("^regex$",                      new FunctionDelegate(Regex)               , 1, 2            );

      RegisterFunction("^iregex$",                     new FunctionDelegate(IRegEx)              , 1, 2            );


      RegisterFunction("^type$",                       new FunctionDelegate(TypeByName)          , 1, 1          );

      RegisterFunction("^convert$",                    new FunctionDelegate(ChangeType)          , 2, 2     );

      RegisterFunction("^new$",                        new FunctionDelegate(ObjectCreate)        , 1, int.MaxValue   );



      // These names apply only when the target of a member call is an IEnumerable, for example
      // items.where(...). Because a string is also IEnumerable, calling one of these names on a
      // string goes here rather than to a string method.
      RegisterLinqFunction("^any$",                   new LinqFunctionEvaluateDelegate(Any)        , 1, 1   );
      RegisterLinqFunction("^all$",                   new LinqFunctionEvaluateDelegate(All)        , 1, 1   );
      RegisterLinqFunction("^count$",                 new LinqFunctionEvaluateDelegate(Count)      , 0, 1   );
      RegisterLinqFunction("^first$",                 new LinqFunctionEvaluateDelegate(First)      , 0, 1   );
      RegisterLinqFunction("^last$",                  new LinqFunctionEvaluateDelegate(Last)       , 0, 1   );
      RegisterLinqFunction("^reverse$",               new LinqFunctionEvaluateDelegate(Reverse)    , 0, 0   );
      RegisterLinqFunction("^average$",               new LinqFunctionEvaluateDelegate(Average)    , 0, 1   );
      RegisterLinqFunction("^max$",                   new LinqFunctionEvaluateDelegate(Max)        , 0, 1   );
      RegisterLinqFunction("^min$",                   new LinqFunctionEvaluateDelegate(Min)        , 0, 1   );
      RegisterLinqFunction("^sum$",                   new LinqFunctionEvaluateDelegate(Sum)        , 0, 1   );
      RegisterLinqFunction("^skip$",                  new LinqFunctionEvaluateDelegate(Skip)       , 1, 1   );
      RegisterLinqFunction("^take$",                  new LinqFunctionEvaluateDelegate(Take)       , 1, 1   );
      RegisterLinqFunction("^where$",                 new LinqFunctionEvaluateDelegate(Where)      , 1, 1   );
      RegisterLinqFunction("^select$",                new LinqFunctionEvaluateDelegate(Select)     , 1, 1   );
      RegisterLinqFunction("^orderby$",               new LinqFunctionEvaluateDelegate(OrderBy)    , 1, 1   );
      RegisterLinqFunction("^orderbydescending$",     new LinqFunctionEvaluateDelegate(OrderByDescending)    , 1, 1   );
      RegisterLinqFunction("^groupby$",               new LinqFunctionEvaluateDelegate(GroupBy)    , 1, 1   );

    }

    /// <summary>
    /// The start and length are passed to the base class, and the error paths below use Start to
    /// locate the operation in the source text.
    /// </summary>
    public ExpressionFunction(ExpressionContext ctx, int start, int length, string operation, params Expression[] param)
      : base(ctx, start, length) {
      this.param = param;
      this.Operation = operation;
    }

    /// <summary>
    /// Adds or replaces the plain function under the given pattern. It returns the registration
    /// that was previously stored under exactly that key, or null, so a caller can hand it back to
    /// UnRegisterFunction to restore the earlier definition.
    /// </summary>
    public static object RegisterFunction(string name, FunctionDelegate func, uint minNumParam, uint maxNumParam) {
      if (string.IsNullOrEmpty(name)) {
        throw new ExpressionException("Function name cannot be empty");
      }

      // The name is accepted only if it has an optional leading caret, an optional @, then
      // letters, digits, backslash, dot, dollar and underscore, with no digit first. This is why
      // anchored names such as "^substr$" are valid.
      if (!System.Text.RegularExpressions.Regex.Match(name, "^\\^{0,1}@{0,1}[a-zA-Z\\\\.$_][0-9a-zA-Z\\\\.$_]*$").Success) {
        throw new ExpressionException("Unsupported name used for function");
      }

      FunctionRegistration old = null;
      FunctionList.TryGetValue(name, out old);

      FunctionRegistration ff = new FunctionRegistration();
      ff.Name = name;
      ff.Function = func;
      ff.MinParams = minNumParam;
      ff.MaxParams = maxNumParam;

      // The indexer overwrites an existing entry with the same key instead of throwing, which is
      // what makes re-registration possible.
      FunctionList[name] = ff;

      return old;
    }

    /// <summary>
    /// Same contract as the plain overload. The new registration sets only EvaluateFunction, so
    /// Evaluate passes it the expressions rather than the values.
    /// </summary>
    public static object RegisterFunction(string name, FunctionEvaluateDelegate func, uint minNumParam, uint maxNumParam) {
      if (string.IsNullOrEmpty(name)) {
        throw new ExpressionException("Function name cannot be empty");
      }

      if (!System.Text.RegularExpressions.Regex.Match(name, "^\\^{0,1}@{0,1}[a-zA-Z\\\\.$_][0-9a-zA-Z\\\\.$_]*$").Success) {
        throw new ExpressionException("Unsupported name used for function");
      }

      FunctionRegistration old = null;
      FunctionList.TryGetValue(name, out old);

      FunctionRegistration ff = new FunctionRegistration();
      ff.Name = name;
      ff.EvaluateFunction = func;
      ff.MinParams = minNumParam;
      ff.MaxParams = maxNumParam;

      FunctionList[name] = ff;

      return old;
    }

    /// <summary>
    /// Writes only to LinqFunctionList, so a Linq name never shadows or replaces a plain function
    /// of the same name.
    /// </summary>
    public static object RegisterLinqFunction(string name, LinqFunctionEvaluateDelegate func, uint minNumParam, uint maxNumParam) {
      if (string.IsNullOrEmpty(name)) {
        throw new ExpressionException("Function name cannot be empty");
      }

      if (!System.Text.RegularExpressions.Regex.Match(name, "^\\^{0,1}@{0,1}[a-zA-Z\\\\.$_][0-9a-zA-Z\\\\.$_]*$").Success) {
        throw new ExpressionException("Unsupported name used for function");
      }


      FunctionRegistration old = null;
      LinqFunctionList.TryGetValue(name, out old);

      FunctionRegistration ff = new FunctionRegistration();
      ff.Name = name;
      ff.LinqFunction = func;
      ff.MinParams = minNumParam;
      ff.MaxParams = maxNumParam;

      LinqFunctionList[name] = ff;

      return old;

    }

    /// <summary>
    /// Removes the name with nothing to restore.
    /// </summary>
    public static void UnRegisterFunction(string name) {
      UnRegisterFunction(name, null);
    }

    /// <summary>
    /// Removes the entry stored under the exact key, then re-registers the saved registration if
    /// one is given. Whichever delegate the saved registration held decides which overload is used,
    /// so a plain function comes back as plain and an evaluate-function as evaluate.
    /// </summary>
    public static void UnRegisterFunction(string name, object old) {
      FunctionList.Remove(name);
      if (old!=null && old is FunctionRegistration) {
        FunctionRegistration ff = (FunctionRegistration)old;
        if (ff.Function!=null) {
          RegisterFunction(ff.Name, ff.Function, ff.MinParams, ff.MaxParams);
        } else {
          RegisterFunction(ff.Name, ff.EvaluateFunction, ff.MinParams, ff.MaxParams);
        }
      }
    }

    /// <summary>
    /// Linq counterpart of UnRegisterFunction. Passing null as old simply removes the name.
    /// </summary>
    public static void UnRegisterLinqFunction(string name,  object old) {
      LinqFunctionList.Remove(name);
      if (old!=null && old is FunctionRegistration) {
        FunctionRegistration ff = (FunctionRegistration)old;
        RegisterLinqFunction(ff.Name, ff.LinqFunction, ff.MinParams, ff.MaxParams);
      }
    }



    /// <summary>
    /// Names are registered as patterns such as "^substr$": the registration named exactly as the
    /// operation comes first, else the first one whose pattern matches it.
    /// </summary>
    static FunctionRegistration FindFunction(Dictionary<string, FunctionRegistration> list, string operation) {
      FunctionRegistration ff;
      // An exact key hit avoids running every pattern as a regular expression.
      if (list.TryGetValue(operation, out ff)) {
        return ff;
      }
      // Patterns are tried in the dictionary's enumeration order and are case-sensitive, so
      // "SUBSTR" does not match "^substr$".
      return list.Values.FirstOrDefault(f => System.Text.RegularExpressions.Regex.IsMatch(operation, f.Name));
    }

    /// <summary>
    /// Evaluates a free-standing function call such as substr(x, 1, 2).
    /// </summary>
    public override object Evaluate(EvaluationContext ctx) {
      FunctionRegistration ff;

      if ((ff = FindFunction(FunctionList, Operation)) == null) {
        // The reported position is the middle of the name. For example, Start 10 with operation
        // "substr" (length 6) gives 13.
        throw new ExpressionContextException(Context, "Unable to find function for operator '" + Operation + "'", this, Start + Operation.Length / 2);
      }

      // The count is compared against unsigned limits. For example, trim with two arguments fails
      // here before the delegate runs.
      if (param.Length < ff.MinParams || param.Length > ff.MaxParams) {
        throw new ExpressionContextException(Context, "Parameters to function '" + Operation + "' does not match for this function", this, Start + Operation.Length / 2);

      }
      try {
        if (ff.Function!=null) {
          // Plain functions get every argument evaluated left to right before the call.
          // Evaluate-functions on the next branch decide for themselves which arguments to
          // evaluate.
          return ff.Function(param.Select(p => p.Evaluate(ctx)).ToArray());
        } else {
          return ff.EvaluateFunction(param, ctx);
        }
      } catch (Exception e) {
        // Any exception from the function is wrapped, keeping the original as the inner exception,
        // so the caller sees a positioned error.
        throw new ExpressionContextException(Context, e.Message, this, Start + Operation.Length / 2, e);
      }

    }

    /// <summary>
    /// Evaluates a member call on an already evaluated target, such as obj.name(args).
    /// </summary>
    public object Evaluate(object obj,  EvaluationContext ctx) {

      object o = obj;
      if (obj == null) {
        throw new ExpressionContextException(Context, "No object set for evaluating '" + Operation + "'", this, Start + Operation.Length / 2);
      }


      MethodInfo[] mis;
      string name;
      // A TypeReference, produced by the type function, means a static call. Public static
      // methods, including inherited ones, are searched, and the call is made without a target
      // instance.
      if (obj is TypeReference) {
        o = null;
        name = "Type "+((TypeReference)obj).Type.Name;
        mis = ((TypeReference)obj).Type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
      } else {
        o = obj;
        Type t = obj.GetType();
        name = t.Name;

        FunctionRegistration ff;
        // Linq functions take precedence over the object's own methods whenever the target is
        // enumerable and the name matches. If the name is not a Linq name, the search falls
        // through to the public instance methods.
        if ((ff = FindFunction(LinqFunctionList, Operation)) != null && obj is IEnumerable) {
          if (param.Length < ff.MinParams || param.Length > ff.MaxParams) {
            throw new ExpressionContextException(Context, "Parameters to Linq function '" + Operation + "' does not match for this function", this, Start + Operation.Length / 2);
          }

          try {
            return ff.LinqFunction((IEnumerable)obj, param, ctx);
          } catch (Exception e) {
            throw new ExpressionContextException(Context, e.Message, this, Start + Operation.Length / 2, e);
          }
        }
        mis = t.GetMethods(BindingFlags.Instance | BindingFlags.Public);
      }


      try {
        // Only methods with exactly this name and a non-void return type are candidates. The
        // arguments are evaluated once here and shared by every candidate Resolve tries.
        object jo = Resolve(mis.Where(x => x.Name == Operation && x.ReturnType != typeof(void)).Cast<MethodBase>(), param.Select(p => p.Evaluate(ctx)).ToArray(), o, out bool found);
        if (found) {
          return jo;
        }
      } catch (Exception e) {
        // Reflection wraps exceptions thrown by the invoked method in TargetInvocationException.
        // Unwrapping it reports the method's own message instead.
        if (e is TargetInvocationException && e.InnerException != null) {
          throw new ExpressionContextException(Context, e.InnerException.Message, this, Start + Operation.Length / 2, e.InnerException);
        } else {
          throw new ExpressionContextException(Context, e.Message, this, Start + Operation.Length / 2, e);
        }
      }

      // This is reached when no candidate could accept the arguments, including the case where
      // there are no public methods with that name at all.
      throw new ExpressionContextException(Context, "Unable to find method '" + Operation + "' on dynamic object of type " + name + " - could be a protected or private method", this, Start + Operation.Length / 2);
    }

    /// <summary>
    /// Picks and invokes the best overload or constructor. First every candidate that can take the
    /// argument count is scored, then candidates are tried from the highest score down until the
    /// arguments convert; found reports whether one was invoked. For example, with Foo(string, int)
    /// and Foo(object, params object[]) and the arguments ("x", 5): the first scores 1 for an exact
    /// count plus 2 for each matching type, giving 5, while the second scores 1 + 2, giving 3, so
    /// Foo(string, int) is tried first.
    /// </summary>
    static object Resolve(IEnumerable<MethodBase> mi, object[] param, object o, out bool found) {
      found = false;
      var methodScores = new List<KeyValuePair<int, MethodBase>>();
      // Ordering by parameter count first means that, because OrderByDescending is stable, equal
      // scores later favour the overload with fewer parameters.
      foreach (var method in mi.OrderBy(m => m.GetParameters().Length)) {
        var p = method.GetParameters();
        // A candidate needs at least as many parameters as there are arguments, unless its last
        // parameter is a params array that can absorb the extra arguments.
        if (p.Length >= param.Length || (p.Length > 0 && Attribute.IsDefined(p.Last(), typeof(ParamArrayAttribute)))) {
          // Parameters beyond the supplied arguments must be optional, or be the trailing params
          // array, so they can be filled in during the build step below.
          if (p.Length <= param.Length || p.Skip(param.Length).All(x => x.IsOptional || (x==p.Last() && Attribute.IsDefined(p.Last(), typeof(ParamArrayAttribute))))) {
            // Open generic methods are skipped, since their type arguments cannot be inferred
            // here.
            if (!method.IsGenericMethodDefinition) {
              // The exact-count bonus is only 1, while each matching argument adds the argument
              // count. Type matches therefore always outweigh an exact parameter count.
              var paramScore = p.Length == param.Length ? 1 : 0;
              foreach (var ParamType in p.Take(Math.Min(param.Length, p.Length))) {
                if (ParamType.ParameterType.IsInstanceOfType(param[ParamType.Position])) {
                  paramScore += param.Length;
                } else if (ParamType.ParameterType.IsArray) {
                  // Extra arguments are absorbed by a params array. For example, Format(string,
                  // params object[]) with ("{0}{1}", 1, 2) scores 3 for the string and 3 for the
                  // two trailing objects, giving 6.
                  if (p.Length < param.Length && Attribute.IsDefined(ParamType, typeof(ParamArrayAttribute))) {
                    if (param.Skip(ParamType.Position).All(x => ParamType.ParameterType.GetElementType().IsInstanceOfType(x))) {
                      paramScore += param.Length;
                    }
                  } else if ( param[ParamType.Position] is IEnumerable &&
                              ((IEnumerable)param[ParamType.Position]).Cast<object>().All(x=> ParamType.ParameterType.GetElementType().IsInstanceOfType(x))) {
                    // An argument that is a collection whose items all fit the array's element
                    // type counts as a match for an array parameter.
                    paramScore += param.Length;
                  }
                }
              }
              methodScores.Add(new KeyValuePair<int, MethodBase>(paramScore, method));
            }
          }
        }
      }

      // Candidates are tried in score order. If converting the arguments fails for one candidate,
      // the next is tried, but exceptions thrown by the invoked method itself are not caught here.
      foreach (var method in methodScores.OrderByDescending(x => x.Key).Select(x => x.Value)) {
        object[] ps = null;
        try {
          var len = param.Length;
          var mp = method.GetParameters();

          // Builds the argument array for each declared parameter. Supplied positions are used
          // directly or converted, and missing positions get defaults.
          ps = mp.Select(pm => {
            if (pm.Position < len) {
              if (pm.ParameterType.IsArray) {
                var T = pm.ParameterType.GetElementType();
                object[] a = null;
                // When there are more arguments than declared parameters, an array parameter
                // collects every argument from its position to the end.
                if (mp.Length < len) {
                  // more actual params than array params
                  a = param.Skip(pm.Position).ToArray();
                } else if (param[pm.Position] is IEnumerable) {
                  a = ((IEnumerable)param[pm.Position]).Cast<object>().ToArray();
                }
                if (a==null) {
                  throw new Exception("unable to convert object to array");
                }
                // A typed array is needed because reflection will not pass an object[] where, for
                // example, an int[] is expected. Each element is converted with Convert.ChangeType
                // unless it already fits.
                Array f = Array.CreateInstance(T, a.Length);
                for (int i = 0; i < a.Length; i++) {
                  object n;
                  if (T.IsInstanceOfType(a[i])) {
                    n = a[i];
                  } else {
                    n = Convert.ChangeType(a[i], T);
                  }
                  f.SetValue(n, i);
                }
                return f;
              } else {
                if (pm.ParameterType.IsInstanceOfType(param[pm.Position])) {
                  return param[pm.Position];
                } else {
                  // Convert.ChangeType handles cases such as the string "5" going to an int
                  // parameter. A failed conversion throws, which moves on to the next candidate.
                  return Convert.ChangeType(param[pm.Position], pm.ParameterType);
                }
              }
            }
            // Unsupplied parameters use the declared default if there is one, otherwise an empty
            // params array, a zeroed value type, or null.
            if ((pm.Attributes & ParameterAttributes.HasDefault) == ParameterAttributes.HasDefault) {
              return pm.DefaultValue;
            } else if (Attribute.IsDefined(pm, typeof(ParamArrayAttribute))) {
              return Array.CreateInstance(pm.ParameterType.GetElementType(), 0);
            } else if (pm.ParameterType.IsValueType) {
              return Activator.CreateInstance(pm.ParameterType);
            } else {
              return null;
            }
          }).ToArray();
        } catch {
          continue;
        }

        // found is set before the call, so an exception raised by the invoked method still counts
        // as the method having been found.
        found = true;
        // Constructors come from the new function and are invoked without a target.
        if (method is ConstructorInfo) {
          return ((ConstructorInfo)method).Invoke(ps);
        } else {
          return method.Invoke(o, ps);
        }
      }
      
      // No candidate converted successfully; found stays false.
      return null;
    }

    /// <summary>
    /// Resolves a type name from text. It tries, in order: a C# keyword alias; Type.GetType, which
    /// also takes assembly-qualified names; a full name in each loaded assembly; a simple name such
    /// as "StringBuilder" across all loaded types; and then the referenced assemblies of the loaded
    /// ones. The first hit wins.
    /// </summary>
    static Type TypeFromName(string T) {
        // A null or empty name gives null rather than an exception.
        if (string.IsNullOrEmpty(T)) {
            return null;
        }
        switch (T) {
          case "bool": return typeof(bool);
          case "byte": return typeof(byte);
          case "sbyte": return typeof(sbyte);
          case "char": return typeof(char);
          case "decimal": return typeof(decimal);
          case "double": return typeof(double);
          case "float": return typeof(float);
          case "int": return typeof(int);
          case "uint": return typeof(uint);
          case "long": return typeof(long);
          case "ulong": return typeof(ulong);
          case "object": return typeof(object);
          case "short": return typeof(short);
          case "ushort": return typeof(ushort);
          case "string": return typeof(string);
        }

        Type t = System.Type.GetType(T, false);
        if (t==null) {
          t = AppDomain.CurrentDomain.GetAssemblies().Select(by => by.GetType( T )).Where( x => x!=null ).FirstOrDefault();
        }
        if (t==null) {
          // This matches on the simple name, so if two namespaces define the same name, whichever
          // is enumerated first is returned.
          t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(by => by.GetTypes()).FirstOrDefault(x=> x.Name==T);
        }

        HashSet<Assembly> assemblies = new HashSet<Assembly>();
        if (t==null) {
          // Loads each referenced assembly and tries the full name in it. The search stops at the
          // first hit, so only the assemblies loaded up to that point are remembered in the set.
          foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
              foreach (AssemblyName assemblyname in assembly.GetReferencedAssemblies()) {
                  Assembly loadedassembly = Assembly.Load(assemblyname);
                  assemblies.Add(loadedassembly);
                  t = loadedassembly.GetType(T);
                  if (t!=null) {
                    break;
                  }


              }
              if (t!=null) {
                break;
              }
          }
        }


        if (t==null) {
          // As a last step, the assemblies loaded above are searched by simple name.
          t = assemblies.SelectMany(x => x.GetTypes()).FirstOrDefault(x => x.Name==T);
        }
        if (t==null) {
          throw new ExpressionException("Unable to find type named '"+T+ "' - did you specify the namespace?" );
        }


        return t;
    }

    /// <summary>
    /// Dumps the evaluation context as an indented listing. With no argument it returns the text;
    /// with one argument that argument names a file, the text is written there, and an empty string
    /// is returned.
    /// </summary>
    static object ShowContext(Expression[] param, EvaluationContext ctx) {
      try {
        StringBuilder languageInformationText = new StringBuilder();
        // The context is passed as the root object. ShowProperties lists it only if it is
        // enumerable.
        ShowProperties(languageInformationText, ctx, string.Empty);


        if (param.Length == 0)
        {
          return languageInformationText.ToString();
        }

        //write the context information into the file named by the first parameter
        File.WriteAllText(param[0].Evaluate(ctx).ToString(), languageInformationText.ToString());

        //when a file name is given, return no value
        return string.Empty;
      } catch (Exception e) {
        throw new ExpressionException("Unable to show context " + e.Message, e);
      }
    }

    /// <summary>
    /// Recursively appends one line per entry, and nested collections are printed under their
    /// parent. Null values, strings and non-enumerable values produce no child lines, which stops
    /// the recursion at leaf values.
    /// </summary>
    static void ShowProperties(StringBuilder information, object luwObject, string prefix)
    {
      if (luwObject == null) { return; }
      if (!(luwObject is IEnumerable)) { return; }
      if (luwObject is string) { return; }

      if (luwObject is IEnumerable<KeyValuePair<string, object>>)
      {
        var kvpEnumerable = (IEnumerable<KeyValuePair<string, object>>)luwObject;
        // The column width is the longest key plus the two quote characters. For example, with
        // keys "a" and "name" the width is 6, so "\"a\"" is padded to 6 and the " = " separators
        // line up.
        int PadRight = kvpEnumerable.Max(key => key.Key.Length) + 2;

        foreach (var property in kvpEnumerable)
        {
          information.AppendLine(prefix + ("\"" + property.Key + "\"").PadRight(PadRight) + " = " + LangaugePropertyInformation(property.Value));
          // The child indent adds the column width plus the 3 characters of " = ", so nested lines
          // start under the parent's value.
          ShowProperties(information, property.Value, prefix + string.Empty.PadRight(PadRight + 3));
        }
      }
      else if (luwObject is IDictionary)
      {
        var oCastedObject2 = (IDictionary)luwObject;
        // An empty dictionary is skipped before Max is called over its keys.
        if (oCastedObject2.Count == 0) { return; }
        int PadRight = oCastedObject2.Keys.Cast<object>().Max(key => key.ToString().Length) + 2;

        foreach (var key in oCastedObject2.Keys)
        {
          information.AppendLine(prefix + ("\"" + key.ToString() + "\"").PadRight(PadRight) + " = " + LangaugePropertyInformation(oCastedObject2[key]));
          ShowProperties(information, oCastedObject2[key], prefix + string.Empty.PadRight(PadRight + 3));
        }
      }
      else
      {
        IEnumerable ob = (IEnumerable)luwObject;
        int i = 0, PadRight;
        // The index column is as wide as the item count has digits, plus 2 for the brackets. For
        // example, 12 items give width 4, which fits "[11]". Counting enumerates the sequence once
        // before the loop enumerates it again.
        PadRight = ob.Cast<object>().Count().ToString().Length + 2;
        foreach (var o in ob)
        {
          information.AppendLine(prefix + ("[" + i.ToString() + "]").PadRight(PadRight) + " = " + LangaugePropertyInformation(o));
          ShowProperties(information, o, prefix + string.Empty.PadRight(PadRight + 3));
          i++;
        }
      }
    }

    /// <summary>
    /// Formats one value for ShowContext. null becomes "[null]", strings appear bare, and any other
    /// value is quoted and followed by a tab and its runtime type name in brackets.
    /// </summary>
    static string LangaugePropertyInformation(object o)
    {
      if (o == null) { return "[null]"; }
      if (o is string)
      {
        return o.ToString();
      }
      return "\"" + o.ToString() + "\"" + " \t[" + o.GetType().ToString() + "]";
    }

    /// <summary>
    /// Uses String.Format with the first argument as the format. For example, call("{0}-{1}", 1, 2)
    /// gives "1-2".
    /// </summary>
    static object Call(object[] param) {
      try {
        return string.Format(param[0].ToString(), param.Skip(1).ToArray());
      } catch (Exception e) {
        throw new ExpressionException("Unable to call String.Format " + e.Message, e);
      }
    }

    /// <summary>
    /// Evaluates the second expression with the thread culture set to the culture named by the
    /// first. Parsing and formatting inside it, such as now or the number parsing in the Linq
    /// aggregates, follow that culture.
    /// </summary>
    static object Language(Expression[] param, EvaluationContext ctx) {
      try {
        // The previous culture is saved by name and looked up again in the finally block, so the
        // culture is reset even when the inner expression throws.
        string previousCulture = Thread.CurrentThread.CurrentCulture.Name;
        Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(param[0].Evaluate(ctx).ToString());
        try {
          return param[1].Evaluate(ctx);
        } finally {
          Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(previousCulture);
        }
      } catch (Exception e) {
        throw new ExpressionException("Unable to change culture to '" + e.Message, e);
      }
    }

    /// <summary>
    /// With no argument it returns the current local time. With one argument it parses the text
    /// using the current culture; with two it requires that exact format.
    /// </summary>
    static object Now(object[] param) {
      try {
        if (param.Length == 1) {

          return DateTime.Parse(param[0].ToString());
        } else if (param.Length == 2) {
          return DateTime.ParseExact(param[0].ToString(), param[1].ToString(), CultureInfo.CurrentCulture);
        } else {
          return DateTime.Now;
        }
      } catch (Exception e) {
        throw new ExpressionException("Unable to evaluate now or date " + e.Message, e);
      }

    }

    static object Join(object[] param) {
      // The first argument must already be a collection; other values are rejected before joining.
      if (!(param[0] is IEnumerable)) {
        throw new ExpressionException("Join requires an IEnumerable as first parameter but was of type " + param[0].GetType().Name + "'");
      }

      try {
        IEnumerable e = (IEnumerable)param[0];
        // Each item is turned into text with ToString and joined with the second argument. For
        // example, join(list(1,2), "-") gives "1-2".
        return string.Join(param[1].ToString(), e.Cast<Object>().Select(o => o.ToString()).ToArray());
      } catch (Exception e) {
        throw new ExpressionException("Join unable to convert IEnumerable '" + e.Message, e);
      }
    }

    static object Split(object[] param) {
      try {
        // Splits on the whole separator string and keeps empty entries. For example, split("a,,b",
        // ",") gives "a", "" and "b".
        return param[0].ToString().Split(new string[] { param[1].ToString() }, StringSplitOptions.None);
      } catch (Exception e) {
        throw new ExpressionException("Split unable to convert to IEnumerable '" + e.Message, e);

      }
    }

    static object Guid(object[] param) {
      try {
        System.Guid g = System.Guid.NewGuid();
        // Returned as text in the default hyphenated format, not as a Guid value.
        return g.ToString();
      } catch (Exception e) {
        throw new ExpressionException("Unable to generate Guid " + e.Message, e);
      }
    }

    static object Regex(object[] param) {
      try {
        // With a second argument this returns whether the text matches. With only the pattern it
        // returns the Regex object itself.
        if (param.Length>1) {
          return new System.Text.RegularExpressions.Regex(param[0].ToString()).IsMatch(param[1].ToString());
        } else {
          return new System.Text.RegularExpressions.Regex(param[0].ToString());
        }
      } catch (Exception e) {
        throw new ExpressionException("Unable to create regex " + e.Message, e);
      }

    }

    /// <summary>
    /// Same as regex but ignoring case.
    /// </summary>
    static object IRegEx(object[] param) {
      try {
        if (param.Length>1) {
          return new System.Text.RegularExpressions.Regex(param[0].ToString(), RegexOptions.IgnoreCase).IsMatch(param[1].ToString());
        } else {
          return new System.Text.RegularExpressions.Regex(param[0].ToString(), RegexOptions.IgnoreCase);
        }
      } catch (Exception e) {
        throw new ExpressionException("Unable to create regex " + e.Message, e);
      }

    }

    /// <summary>
    /// Wraps the type so that a later member call on the result is routed to the type's public
    /// static methods.
    /// </summary>
    static object TypeByName(object[] param) {
      try {
        return new TypeReference() {Type  = TypeFromName(param[0].ToString())};
      } catch (Exception e) {
        throw new ExpressionException("Unable to find type " + e.Message, e);
      }
    }

    static object ChangeType(object[] param) {
      try {
        // The second argument names the target type, using the same lookup as type. For example,
        // convert("42", "int") gives the integer 42.
        return Convert.ChangeType(param[0],TypeFromName(param[1].ToString()));
      } catch (Exception e) {
        throw new ExpressionException("Unable to convert to type " + e.Message, e);
      }
    }



    /// <summary>
    /// The first argument names the type and the rest go to its public constructors, which are
    /// chosen by the same scoring as method calls. The result is null if no constructor accepts the
    /// arguments.
    /// </summary>
    static object ObjectCreate(object[] param) {
      try {
        return Resolve(TypeFromName(param[0].ToString()).GetConstructors(BindingFlags.Public|BindingFlags.Instance).Cast<MethodBase>(), param.Skip(1).ToArray(), null, out _);
      } catch (Exception e) {
        throw new ExpressionException("Unable to convert to type " + e.Message, e);
      }
    }


    /// <summary>
    /// Takes a start position and an optional length, and clamps both instead of throwing. For
    /// example, substr("hello", 3) gives "lo", and substr("hello", 10, 2) clamps start to 5 and the
    /// length to 0, giving an empty string.
    /// </summary>
    static object Substring(object[] param) {
      try {
        var str = param[0].ToString();
        int start;
        if (!int.TryParse(param[1].ToString(), out start)) {
          throw new ArgumentException("Start index for substring must be integer");
        }
        int end = int.MaxValue;
        if (param.Length>2 && !int.TryParse(param[2].ToString(), out end)) {
          throw new ArgumentException("Length for substring must be integer");
        }
        // A value made of exactly two double-quote characters with start 1 is returned unchanged.
        if (str=="\"\"" && start==1) {
          return "\"\"";
        }
        // A negative start becomes 0, and a start past the end becomes the length of the string.
        start = Math.Max(0, Math.Min(start, str.Length));
        end = Math.Max(0, Math.Min(end, str.Length - start));
        if (end==0) {
          return string.Empty;
        }
        return str.Substring(start, end);

      } catch (Exception e) {
        throw new ExpressionException("Unable to peform substr on string " + e.Message, e);
      }
    }

    /// <summary>
    /// Pads on the left to the given total width, with a space by default. If the text is already
    /// that long it comes back unchanged. The padding argument must be exactly one character.
    /// </summary>
    static object PadLeft(object[] param) {
      try {
        var str = param[0].ToString();
        int len;
        if (!int.TryParse(param[1].ToString(), out len)) {
          throw new ArgumentException("Length for lpad must be integer");
        }
        char paddingChar = ' ';
        if (param.Length>2) {
          string paddingString = param[2].ToString();
          if (paddingString.Length!=1) {
            throw new ArgumentException("lpad padding must be single character string");
          }
          paddingChar = paddingString[0];
        }
        return str.PadLeft(len, paddingChar);

      } catch (Exception e) {
        throw new ExpressionException("Unable to peform substr on string " + e.Message, e);
      }
    }

    /// <summary>
    /// Right-hand counterpart of lpad, with the same width and padding rules.
    /// </summary>
    static object PadRight(object[] param) {
      try {
        var str = param[0].ToString();
        int len;
        if (!int.TryParse(param[1].ToString(), out len)) {
          throw new ArgumentException("Length for rpad must be integer");
        }
        char paddingChar = ' ';
        if (param.Length>2) {
          string paddingString = param[2].ToString();
          if (paddingString.Length!=1) {
            throw new ArgumentException("rpad padding must be single character string");
          }
          paddingChar = paddingString[0];
        }
        return str.PadRight(len, paddingChar);

      } catch (Exception e) {
        throw new ExpressionException("Unable to peform substr on string " + e.Message, e);
      }
    }

    static object Trim(object[] param) {
      try {
        return param[0].ToString().Trim();
      } catch (Exception e) {
        throw new ExpressionException("Unable to peform trim on string " + e.Message, e);
      }
    }

    /// <summary>
    /// ToLower and ToUpper without arguments follow the current culture, so the result can differ
    /// inside language().
    /// </summary>
    static object Lower(object[] param) {
      try {
        return param[0].ToString().ToLower();
      } catch (Exception e) {
        throw new ExpressionException("Unable to peform lower on string (lcase) " + e.Message, e);
      }
    }
    static object Upper(object[] param) {
      try {
        return param[0].ToString().ToUpper();
      } catch (Exception e) {
        throw new ExpressionException("Unable to peform upper on string (ucase) " + e.Message, e);
      }
    }

    static object Replace(object[] param) {
      try {
        return param[0].ToString().Replace(param[1].ToString(), param[2].ToString());
      } catch (Exception e) {
        throw new ExpressionException("Unable to peform replace " + e.Message, e);
      }
    }

    /// <summary>
    /// Evaluates the first expression and falls back to the second expression, or to an empty
    /// string, when the first throws or yields null. Any non-null value, including an empty string,
    /// is returned unchanged.
    /// </summary>
    static object IfEmpty(Expression[] param, EvaluationContext ctx) {
      try
      {
        object current = null;
        bool useDefaultValue = false;

        try
        {
          // Errors are caught here on purpose, so that a failing lookup counts as an empty value
          // instead of stopping the evaluation.
          current = param[0].Evaluate(ctx);
        }
        catch (Exception)
        {
          useDefaultValue = true;
        }

        if (useDefaultValue || current == null)
        {
          if (param.Length > 1)
          {
            // The fallback is evaluated only when it is needed.
            return param[1].Evaluate(ctx);
          }
          return string.Empty;
        }

        return current;
        
      } catch (Exception e) {
        throw new ExpressionException("Unable to peform ifempty " + e.Message, e);
      }
    }

    /// <summary>
    /// Returns true on the first element for which the predicate reads as true, and false for an
    /// empty collection. A result counts as true if its text parses as a bool that is true, or as a
    /// non-zero integer. Any other text, such as "yes", counts as neither.
    /// </summary>
    static object Any(IEnumerable e, Expression[] param, EvaluationContext ctx) {
      // A context level is pushed for the loop and popped in the finally block, even after an
      // early return. SetThis hands each element to the context before the predicate is evaluated.
      ctx.PushContext();
      try {
        foreach (var o in e) {
          ctx.SetThis(o);
          var b = param[0].Evaluate(ctx);
          bool b1;
          if (bool.TryParse(b.ToString(), out b1)) {
            if (b1) {
              return true;
            }
          } else {
            int n1;
            if (int.TryParse(b.ToString(), out n1)) {
              if (n1!=0) {
                return true;
              }
            }
          }
        }
      } finally {
        ctx.PopContext();
      }
      return false;
    }

    /// <summary>
    /// Returns false on the first element whose result reads as false or as integer 0. Results that
    /// parse as neither are ignored, and an empty collection gives true.
    /// </summary>
    static object All(IEnumerable e, Expression[] param, EvaluationContext ctx) {
      ctx.PushContext();
      try {

        foreach (var o in e) {
          ctx.SetThis(o);
          var b = param[0].Evaluate(ctx);
          bool b1;
          if (bool.TryParse(b.ToString(), out b1)) {
            if (!b1) {
              return false;
            }
          } else {
            int n1;
            if (int.TryParse(b.ToString(), out n1)) {
              if (n1==0) {
                return false;
              }
            }
          }
        }
      } finally {
        ctx.PopContext();
      }
      return true;
    }

    /// <summary>
    /// Without an argument it counts every element. With a predicate it counts the elements whose
    /// result reads as true or as a non-zero integer.
    /// </summary>
    static object Count(IEnumerable e, Expression[] param, EvaluationContext ctx) {
      int count = 0;
      ctx.PushContext();
      try {
        foreach (var o in e) {

          if (param.Length>0) {
            ctx.SetThis(o);
            object b = param[0].Evaluate(ctx);
            bool b1;
            if (bool.TryParse(b.ToString(), out b1)) {
              if (b1) {
                count++;
              }
            } else {
              int n1;
              if (int.TryParse(b.ToString(), out n1)) {
                if (n1!=0) {
                  count++;
                }
              }
            }
          } else {
            count++;
          }
        }
      } finally {
        ctx.PopContext();
      }
      return count;
    }

    /// <summary>
    /// Returns the first element, or the first that passes the predicate under the same
    /// true-or-non-zero rule. It returns null when there is none.
    /// </summary>
    static object First(IEnumerable e, Expression[] param, EvaluationContext ctx) {
      ctx.PushContext();
      try {
        foreach (var o in e) {
          if (param.Length>0) {
            ctx.SetThis(o);
            object b = param[0].Evaluate(ctx);
            bool b1;
            if (bool.TryParse(b.ToString(), out b1)) {
              if (!b1) {
                continue;
              }
            } else {
              int n1;
              if (!int.TryParse(b.ToString(), out n1) || n1==0) {
                continue;
              }
            }
          }
          return o;
        }
      } finally {
        ctx.PopContext();
      }
      return null;

    }

    /// <summary>
    /// Pushing every element onto a stack and returning the stack reverses the order, because a
    /// stack enumerates last-in first. For example, 1, 2, 3 comes back as 3, 2, 1.
    /// </summary>
    static object Reverse(IEnumerable e, Expression[] param, EvaluationContext ctx) {
      Stack<Object> stack = new Stack<object>();
      foreach (var o in e) {
        stack.Push(o);
      }
      return stack;
    }

    /// <summary>
    /// Walks the whole collection and keeps the last element that passes, or null.
    /// </summary>
    static object Last(IEnumerable e, Expression[] param, EvaluationContext ctx) {
      object last = null;

      ctx.PushContext();
      try {
        foreach (var o in e) {
          if (param.Length>0) {
            ctx.SetThis(o);
            object b = param[0].Evaluate(ctx);
            bool b1;
            if (bool.TryParse(b.ToString(), out b1)) {
              if (!b1) {
                continue;
              }
            } else {
              int n1;
              if (!int.TryParse(b.ToString(), out n1) || n1==0) {
                continue;
              }
            }
          }
          last = o;
        }

      } finally {
        ctx.PopContext();
      }

      return last;
    }

    /// <summary>
    /// Averages the elements, or the argument's value per element, as decimals parsed from their
    /// text in the current culture. For example, 1, 2 and 4 give 7/3. An empty collection throws
    /// rather than dividing by zero.
    /// </summary>
    static object Average(IEnumerable e, Expression[] param, EvaluationContext ctx) {
      int count = 0;
      decimal sum = 0;

      ctx.PushContext();
      try {
        foreach (var o in e) {
          ctx.SetThis(o);
          decimal n1;
          // Text that is not a decimal aborts the whole aggregate.
          if (!decimal.TryParse((param.Length>0 ? param[0].Evaluate(ctx) : o).ToString(), out n1)) {
            throw new ExpressionException("Unable to convert object to decimal");
          }
          if (count==0) {
            sum = n1;
          } else {
            sum += n1;
          }
          count++;
        }
      } finally {
        ctx.PopContext();
      }
      if (count ==0) {
        throw new ExpressionException("Unable to find average - no items in collection");

      }
      return sum/count;
    }



    static object Max(IEnumerable e, Expression[] param, EvaluationContext ctx) {
      int count = 0;
      decimal max = 0;
      ctx.PushContext();
      try {
        foreach (var o in e) {
          ctx.SetThis(o);
          decimal n1;
          if (!decimal.TryParse((param.Length>0 ? param[0].Evaluate(ctx) : o).ToString(), out n1)) {
            throw new ExpressionException("Unable to convert object to decimal");
          }
          // The first value seeds max, so an all-negative set such as -5 and -2 gives -2 rather
          // than 0.
          if (count==0) {
            max = n1;
          } else if (n1 >max ) {
            max = n1;
          }
          count++;
        }
      } finally {
        ctx.PopContext();
      }
      if (count ==0) {
        throw new ExpressionException("Unable to find maximum - no items in collection");

      }
      return max;
    }

    static object Min(IEnumerable e, Expression[] param, EvaluationContext ctx) {
      int count = 0;
      decimal min = 0;
      ctx.PushContext();
      try {
        foreach (var o in e) {
          ctx.SetThis(o);
          decimal n1;
          if (!decimal.TryParse((param.Length>0 ? param[0].Evaluate(ctx) : o).ToString(), out n1)) {
            throw new ExpressionException("Unable to convert object to decimal");
          }
          // The first value seeds min for the same reason as in Max.
          if (count==0) {
            min = n1;
          } else if (n1<min) {
            min = n1;
          }
          count++;
        }
      } finally {
        ctx.PopContext();
      }
      if (count ==0) {
        throw new ExpressionException("Unable to find minimum - no items in collection");

      }
      return min;
    }

    static object Sum(IEnumerable e, Expression[] param, EvaluationContext ctx) {
      int count = 0;
      decimal sum = 0;
      ctx.PushContext();
      try {
        foreach (var o in e) {
          ctx.SetThis(o);
          decimal n1;
          if (!decimal.TryParse((param.Length>0 ? param[0].Evaluate(ctx) : o).ToString(), out n1)) {
            throw new ExpressionException("Unable to convert object to decimal");
          }
          sum += n1;
          count++;
        }
      } finally {
        ctx.PopContext();
      }

      // Unlike the other aggregates, an empty collection gives 0.
      return sum;
    }

    /// <summary>
    /// Returns a new list without the first n elements. For example, skip(2) over a, b, c, d gives
    /// c, d. A count larger than the collection gives an empty list.
    /// </summary>
    static object Skip(IEnumerable e, Expression[] param, EvaluationContext ctx) {
      int count;
      List<object> result = new List<object>();

      int n1;
      if (!int.TryParse(param[0].Evaluate(ctx).ToString(), out n1)) {
        throw new ExpressionException("Number of items to skip must be integer");
      }
      if (n1<0) {
        throw new ExpressionException("Cannot skip "+n1.ToString()+" item - must be zero or more");
      }

      count = 0;
      foreach (var o in e) {
        // The counter is incremented before the comparison, so element k, counted from 1, is kept
        // only when k is greater than n.
        if (++count > n1) {
          result.Add(o);
        }
      }

      return result;
    }

    /// <summary>
    /// Returns up to the first n elements. For example, take(2) over a, b, c, d gives a, b, and
    /// take(0) gives an empty list.
    /// </summary>
    static object Take(IEnumerable e, Expression[] param, EvaluationContext ctx) {
      int count = 0;
      List<object> result = new List<object>();

      int n1;
      if (!int.TryParse(param[0].Evaluate(ctx).ToString(), out n1)) {
        throw new ExpressionException("Number of items to take must be integer");
      }
      if (n1<0) {
        throw new ExpressionException("Cannot take "+n1.ToString()+" items - must be zero or more");
      }

      count =0;
      foreach (var o in e) {
        // The counter is tested before it is incremented, so the loop stops when it meets element
        // n + 1 and does not read further.
        if (count++ >= n1) {
          break;
        }
        result.Add(o);
      }
      return result;
    }

    /// <summary>
    /// Keeps the elements whose predicate result is true or non-zero, preserving their order.
    /// </summary>
    static object Where(IEnumerable e, Expression[] param, EvaluationContext ctx) {
      ctx.PushContext();

      List<object> result = new List<object>();
      try {
        foreach (var o in e) {
          ctx.SetThis(o);
          object b = param[0].Evaluate(ctx);
          // Boxed bool and int results are tested directly. Only other types go through the text
          // parsing, which accepts "True"/"False" or integer text.
          if (b is bool) {
            if ((bool)b) {
              result.Add(o);
            }
          } else if (b is int) {
            if ((int)b!=0) {
              result.Add(o);
            }
          } else {
            bool b1;
            if (bool.TryParse(b.ToString(), out b1)) {
              if (b1) {
                result.Add(o);
              }
            } else {
              int n1;
              if (int.TryParse(b.ToString(), out n1)) {
                if (n1!=0) {
                  result.Add(o);
                }
              }
            }
          }
        }
      } finally {
        ctx.PopContext();
      }

      return result;
    }

    /// <summary>
    /// Projects every element through the argument expression, in order, into a new list.
    /// </summary>
    static object Select(IEnumerable e, Expression[] param, EvaluationContext ctx) {
      ctx.PushContext();


      List<object> result = new List<object>();
      try {
        foreach (var o in e) {
          ctx.SetThis(o);
          var b = param[0].Evaluate(ctx);
          result.Add(b);
        }
      } finally {
        ctx.PopContext();
      }
      return result;
    }

    /// <summary>
    /// Copies the elements and then sorts them by the key that the argument yields for each
    /// element. The keys are compared with the default comparer, so they must be mutually
    /// comparable.
    /// </summary>
    static object OrderBy(IEnumerable e, Expression[] param, EvaluationContext ctx) {
      ctx.PushContext();

      List<object> result = new List<object>();
      try {
        foreach (var o in e) {
          result.Add(o);
        }

        // ToArray forces the sort inside the try block. A deferred query would instead evaluate
        // its keys after PopContext had already run. Enumerable.OrderBy is stable, so elements
        // with equal keys keep their input order.
        return result
          .OrderBy(o => { ctx.SetThis(o); return param[0].Evaluate(ctx); })
          .ToArray();

      } finally {
        ctx.PopContext();
      }
    }

    static object OrderByDescending(IEnumerable e, Expression[] param, EvaluationContext ctx) {
      ctx.PushContext();

      List<object> result = new List<object>();
      try {
        foreach (var o in e) {
          result.Add(o);
        }

        return result
        .OrderByDescending(o => { ctx.SetThis(o);  return param[0].Evaluate(ctx); })
        .ToArray();

      } finally {
        ctx.PopContext();
      }
    }

    /// <summary>
    /// Groups the elements by the argument's value and returns a list of groups in first-seen
    /// order. The keys themselves are not returned. For example, grouping 1, 2, 3, 4 by odd or even
    /// gives (1, 3) and (2, 4).
    /// </summary>
    static object GroupBy(IEnumerable e, Expression[] param, EvaluationContext ctx) {

      List<List<object>> grouping = new List<List<object>>();

      Dictionary<object, List<object>> current = new Dictionary<object, List<object>>();
      object key;
      // Dictionary does not allow null keys, so every null key is mapped to this one private
      // object and all null-keyed elements share a single group.
      object NULLVALUE = new object();
      ctx.PushContext();

      try {
        foreach (var o in e) {
          ctx.SetThis(o);
          key = param[0].Evaluate(ctx);

          if (key==null) {
            key = NULLVALUE;
          }

          // Keys are compared with Equals and GetHashCode, so two boxed 1s fall into the same
          // group, but an int 1 and a long 1 form separate groups.
          if(!current.ContainsKey(key)) {
            List<object> l = new List<object>();
            l.Add(o);
            grouping.Add(l);
            current[key] = l;
          } else {
            current[key].Add(o);
          }
        }
      } finally {
        ctx.PopContext();
      }

      return grouping;

    }

    /// <summary>
    /// Entry stored in the function tables. Name is the registration pattern, and the register
    /// methods set exactly one of the three delegates.
    /// </summary>
    sealed class FunctionRegistration {
      public string Name;
      public FunctionDelegate Function;
      public FunctionEvaluateDelegate EvaluateFunction;
      public LinqFunctionEvaluateDelegate LinqFunction;
      public uint MinParams;
      public uint MaxParams;
    }

    /// <summary>
    /// Marks a value as a type rather than an instance, so that Evaluate(obj, ctx) searches the
    /// type's public static methods.
    /// </summary>
    internal sealed class TypeReference {
      public Type Type;

      /// <summary>
      /// Shows the type's full name when a type is set.
      /// </summary>
      public override string ToString() {
        if (Type != null) {
          return Type.ToString();
        }
        return base.ToString();
      }
    }

  }
}
