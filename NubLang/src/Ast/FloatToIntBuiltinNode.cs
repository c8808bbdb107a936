/*
 * Stores a float-to-integer conversion, keeping the operand's float type and the integer target
 * apart from the node's own Type; only the operand is a child.
 */
using System;
using System.Collections.Generic;

using NubLang.Syntax;

namespace NubLang.Ast
{
    /// <summary>
    /// Type is passed in separately and is not derived from TargetType here.
    /// </summary>
    public record FloatToIntBuiltinNode(List<Token> Tokens, NubType Type, ExpressionNode Value, NubFloatType ValueType, NubIntType TargetType) : RValueExpressionNode(Tokens, Type)
    {
        public ExpressionNode Value { get; init; } = Value;
        public NubFloatType ValueType { get; init; } = ValueType;
        public NubIntType TargetType { get; init; } = TargetType;

        public override IEnumerable<Node> Children()
        {
            yield return Value;
        }
    }
}
