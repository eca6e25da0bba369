/*
 * Chooses a directive for each line by trying a fixed, ordered list of matcher and factory pairs.
 * The first matcher that accepts the line lets its factory build the directive and advance the
 * index, possibly past many lines. Lines no matcher accepts become InlineExpressionDirective.
 * ParseAll collects top-level directives into a NodeSequence, and block directives call ParseNode
 * for their own bodies.
 */
using MelnoTec.Common.Expression;
using System.Collections.Generic;

sealed class NodeParser
{
    public delegate bool MatchPredicate(ExpressionContext line);
    /// <summary>
    /// A factory must move index forward by at least one line, or ParseAll's loop never ends.
    /// </summary>
    public delegate Directive NodeFactory(ParseSettings settings, ExpressionContext[] lines, ref int index);

    private class NodeHandler
    {
        public MatchPredicate matcher;
        public NodeFactory factory;
    }

    /// <summary>
    /// Order matters: the first matching handler wins, so an earlier entry shadows a later one for
    /// lines both accept.
    /// </summary>
    static List<NodeHandler> handlers;

    public NodeParser()
    {
    }

    /// <summary>
    /// Handlers are registered once, when the type is first used.
    /// </summary>
    static NodeParser()
    {
        handlers = new List<NodeHandler>();
        handlers.Add(new NodeHandler(){matcher = AssignmentNode.MatchesAssignment, factory = AssignmentNode.ParseAssignment});
        handlers.Add(new NodeHandler(){matcher = ConditionalNode.MatchesIf, factory = ConditionalNode.ParseIf});
        handlers.Add(new NodeHandler(){matcher = ForEachStatement.IsStartLine, factory = ForEachStatement.ParseBlock});
        handlers.Add(new NodeHandler(){matcher = SetVariableDirective.Matches, factory = SetVariableDirective.ParseDirective});
        handlers.Add(new NodeHandler(){matcher = IncludeDirective.Matches, factory = IncludeDirective.ParseDirective});
        handlers.Add(new NodeHandler(){matcher = DefineBlockStatement.IsStartLine, factory = DefineBlockStatement.ParseDefinition});
        handlers.Add(new NodeHandler(){matcher = BlockNode.MatchesBlockOpen, factory = BlockNode.ParseBlockOpen});
        handlers.Add(new NodeHandler(){matcher = ConditionDirective.Matches, factory = ConditionDirective.ParseDirective});
        handlers.Add(new NodeHandler(){matcher = InlineExpressionNode.MatchesInline, factory = InlineExpressionNode.ParseInline});
        handlers.Add(new NodeHandler(){matcher = EmptyExpressionNode.MatchesEmpty, factory = EmptyExpressionNode.CreateEmpty});
        handlers.Add(new NodeHandler(){matcher = UnescapeNode.MatchesUnescape, factory = UnescapeNode.ParseUnescape});
        handlers.Add(new NodeHandler(){matcher = EndOfBlockDirective.Matches, factory = EndOfBlockDirective.ParseDirective});
    }

    public static Directive ParseNode(ParseSettings settings, ExpressionContext[] lines, ref int index)
    {
        foreach (NodeHandler handler in handlers)
        {
            if (handler.matcher(lines[index]))
            {
                return handler.factory(settings, lines, ref index);
            }
        }

        // The fallback consumes a single line.
        return new InlineExpressionDirective(lines[index++]);
    }

    public static Directive ParseAll(ParseSettings settings, ExpressionContext[] lines)
    {
        // A null settings object is replaced with defaults before any factory sees it.
        if (settings == null)
            settings = new ParseSettings();

        NodeSequence sequence = new NodeSequence();
        int index = 0;
        while (index < lines.Length)
        {
            sequence.children.Add(ParseNode(settings, lines, ref index));
        }

        return sequence;
    }
}
