/*
 * An rvalue node for the size of TargetType; its own Type is passed in separately, and it has no
 * child expressions.
 */
using System;
using System.Collections.Generic;

using NubLang.Syntax;


namespace NubLang.Ast
{
    public record SizeBuiltinNode(List<Token> Tokens, NubType Type, NubType TargetType) : RValueExpressionNode(Tokens, Type)
    {
        public NubType TargetType { get; init; } = TargetType;

        public override IEnumerable<Node> Children()
        {
            return [];
        }
    }
}
