/*
 * Entry points that run the expression engine over files, line arrays, single expressions or
 * inline markers. The file and line-array forms build one ExpressionContext per line, numbered
 * from 1, hand them to NodeParser.ParseAll, and expand the resulting Directive with a new
 * MacroTable between ctx.PushContext and ctx.PopContext. Process on a single string replaces each
 * "${&{...}}$" marker with the string form of its evaluated content. The bool-returning file
 * Process logs any exception and returns false, while the ProcessEx forms let it propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;

namespace MelnoTec.Common.Expression
{
    public class ExpressionProcessing
    {
        /// <summary>
        /// CONTENT cannot contain a '$'. The match covers the whole marker, and that whole marker
        /// is what gets removed.
        /// </summary>
        private static Regex reconl = new Regex(@"\$\{&\{(?<CONTENT>[^\$]+)\}\}\$", RegexOptions.Compiled);
        public static bool Process(string srcFile, string dstFile, EvaluationVars vars)
        {
            return Process(srcFile, dstFile, new EvaluationContext(vars));
        }
        public static bool Process(string srcFile, string dstFile, EvaluationContext ctx)
        {
            return Process(srcFile, dstFile, ctx, null);
        }
        public static bool Process(string srcFile, string dstFile, EvaluationVars vars, ParseSettings settings)
        {
            return Process(srcFile, dstFile, new EvaluationContext(vars), settings);
        }
        public static bool Process(string srcFile, string dstFile, EvaluationContext ctx, ParseSettings settings)
        {
            try
            {
                ProcessEx(srcFile, dstFile, ctx, settings);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                return false;
            }
            return true;
        }
        public static void ProcessEx(string srcFile, string dstFile, EvaluationVars vars)
        {
            ProcessEx(srcFile, dstFile, new EvaluationContext(vars));
        }
        public static void ProcessEx(string srcFile, string dstFile, EvaluationContext ctx)
        {
            ProcessEx(srcFile, dstFile, ctx, null);
        }
        public static void ProcessEx(string srcFile, string dstFile, EvaluationVars vars, ParseSettings settings)
        {
            ProcessEx(srcFile, dstFile, new EvaluationContext(vars), settings);
        }
        public static void ProcessEx(string srcFile, string dstFile, EvaluationContext ctx, ParseSettings settings)
        {
            if (settings == null)
            {
                settings = new ParseSettings();
            }
            // The same dictionary goes to every line's context through SetCache.
            Dictionary<TrackedString, Expression> dummy1 = new Dictionary<TrackedString, Expression>();
            ExpressionContext[] contexts = File.ReadAllLines(srcFile, settings.FileEncoding).Select(ein =>
            {
                ExpressionContext e = new ExpressionContext(null, ein);
                e.SetCache(dummy1);
                return e;
            }).ToArray();
            for (int i = 0; i < contexts.Length; i++)
            {
                contexts[i].File = srcFile;
                contexts[i].Line = i + 1;
            }
            // The PopContext in the finally runs even when parsing or expansion throws.
            ctx.PushContext();
            string[] outputLines;
            try
            {
                Directive mainBlock = NodeParser.ParseAll(settings, contexts);
                outputLines = mainBlock.Expand(settings, ctx, new MacroTable());
            }
            finally
            {
                ctx.PopContext();
            }
            // Reached only when expansion succeeded, so a failure writes nothing to dstFile.
            File.WriteAllLines(dstFile, outputLines, settings.FileEncoding);
        }
        public static string[] Process(string[] srclines, EvaluationVars vars)
        {
            return Process(srclines, new EvaluationContext(vars));
        }
        public static string[] Process(string[] srclines, EvaluationContext ctx)
        {
            return Process(srclines, ctx, null);
        }
        public static string[] Process(string[] srclines, EvaluationContext ctx, ParseSettings settings)
        {
            if (settings == null)
            {
                settings = new ParseSettings();
            }
            // Unlike the file form, these contexts get no File and no shared cache, and parsing
            // happens before PushContext.
            ExpressionContext[] contexts = srclines.Select(ein => new ExpressionContext(null, ein)).ToArray();
            for (int i = 0; i < contexts.Length; i++)
            {
                contexts[i].Line = i + 1;
            }
            Directive mainBlock = NodeParser.ParseAll(settings, contexts);
            ctx.PushContext();
            try
            {
                return mainBlock.Expand(settings, ctx, new MacroTable());
            }
            finally
            {
                ctx.PopContext();
            }
        }
        public static string Process(string src, EvaluationVars vars)
        {
            return Process(src, new EvaluationContext(vars));
        }
        public static object ProcessExpression(string src, EvaluationVars vars)
        {
            return ProcessExpression(src, new EvaluationContext(vars));
        }
        /// <summary>
        /// Empty or whitespace-only text parses to null, and null is then returned without
        /// evaluating anything.
        /// </summary>
        public static object ProcessExpression(string src, EvaluationContext ctx)
        {
            try
            {
                ExpressionContext expCtx = new ExpressionContext(null, src);
                expCtx.ExpressionStart = 0;
                expCtx.ExpressionLength = src.Length;
                Expression expr = ExpressionHandler.Parse(expCtx);
                return expr?.Evaluate(ctx);
            }
            catch(ExpressionContextException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ExpressionContextException(new ExpressionContext(null, src), e.Message, e);
            }
        }
        public static string Process(string src, EvaluationContext ctx)
        {
            // Each pass takes the first remaining marker in the updated src, so a value whose text
            // itself forms a marker is expanded again on a later pass.
            while (true)
            {
                Match m = reconl.Match(src);
                if (!m.Success)
                {
                    break;
                }
                ctx.PushContext();
                try
                {
                    // Offsets into the whole src are passed instead of a substring, so the context
                    // keeps the surrounding text.
                    Expression expr = ExpressionHandler.Parse(new ExpressionContext(null, src)
                    {
                        ExpressionStart = m.Groups["CONTENT"].Index,
                        ExpressionLength = m.Groups["CONTENT"].Length
                    });
                    // When Parse returns null, nothing is inserted and the marker simply
                    // disappears.
                    src = src.Remove(m.Index, m.Length);
                    if (expr != null)
                    {
                        src = src.Insert(m.Index, expr.Evaluate(ctx).ToString());
                    }
                }
                catch (ExpressionContextException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new ExpressionContextException(new ExpressionContext(null, src), e.Message, e);
                }
                finally
                {
                    ctx.PopContext();
                }
            }
            return src;
        }
    }
}
