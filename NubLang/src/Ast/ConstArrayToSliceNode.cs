/*
 * Wraps an array expression as an rvalue whose type the caller supplies, and Children yields only
 * that array.
 */
using System;
using System.Collections.Generic;

using NubLang.Syntax;


namespace NubLang.Ast
{
    public record ConstArrayToSliceNode(List<Token> Tokens, NubType Type, ExpressionNode Array) : RValueExpressionNode(Tokens, Type)
    {
        public ExpressionNode Array { get; init; } = Array;
        public override IEnumerable<Node> Children()
        {
            yield return Array;
        }
    }
}
