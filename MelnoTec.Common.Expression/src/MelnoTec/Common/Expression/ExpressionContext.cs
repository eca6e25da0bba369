/*
 * Describes where an expression lies: the whole source line, the expression's start and length
 * within it, an optional file and line for messages, and a parent link for nested evaluations. A
 * root context creates the parse cache dictionary and hands it by reference to each child, so a
 * whole chain shares one cache.
 */
using System;
using System.Collections.Generic;

namespace MelnoTec.Common.Expression
{
    public class ExpressionContext
    {
        public ExpressionContext(ExpressionContext parent, string fullLine)
            : this(parent, fullLine, 0, fullLine != null ? fullLine.Length : 0)
        {
        }

        public ExpressionContext(ExpressionContext parent, string fullLine, int exprStart, int exprLength)
        {
            this.Parent = parent;
            if (parent != null)
            {
                // Shares the parent's dictionary instance, not a copy.
                this.SetCache(parent.GetCache());
            }
            else
            {
                this.SetCache(new Dictionary<TrackedString, Expression>());
            }

            if (fullLine == null)
            {
                throw new ArgumentException("fullLine == null");
            }
            if (exprStart < 0)
            {
                throw new ArgumentException("exprStart < 0");
            }
            if (exprLength < 0)
            {
                throw new ArgumentException("exprLength < 0");
            }
            // Example: on "abc", start 1 with length 2 is accepted and ExpressionString is "bc",
            // while start 1 with length 3 throws.
            if (exprStart + exprLength > fullLine.Length)
            {
                throw new ArgumentException("exprStart+ exprLength > length");
            }

            this.FullLine = fullLine;
            this.ExpressionLength = exprLength;
            this.ExpressionStart = exprStart;
        }

        private Dictionary<TrackedString, Expression> _cache;

        internal Dictionary<TrackedString, Expression> GetCache()
        {
            return _cache;
        }

        internal void SetCache(Dictionary<TrackedString, Expression> cache)
        {
            _cache = cache;
        }

        public ExpressionContext Parent { get; set; }
        public string File { get; set; }
        public int? Line { get; set; }

        public string FullLine { get; set; }
        public string ExpressionString { get { return this.FullLine.Substring(this.ExpressionStart, this.ExpressionLength); } }
        public int ExpressionStart { get; set; }
        public int ExpressionLength { get; set; }

        /// <summary>
        /// Shallow copy: the clone keeps the same parent and the same cache dictionary.
        /// </summary>
        public ExpressionContext Clone()
        {
            return (ExpressionContext)this.MemberwiseClone();
        }
    }
}
