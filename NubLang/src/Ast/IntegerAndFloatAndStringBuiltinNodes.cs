/*
 * Three conversion nodes whose result types come from their constructor arguments instead of being
 * passed in; each yields its operand as its only child.
 */
using System.Collections.Generic;

using NubLang.Syntax;


namespace NubLang.Ast
{
    /// <summary>
    /// The result type is built from the target fields: for example, TargetSignedness true and
    /// TargetWidth 32 give NubIntType(true, 32), printed as i32. The start fields describe the
    /// operand and are not checked against it here.
    /// </summary>
    public record ConvertIntNode(List<Token> Tokens, ExpressionNode Value, int StartWidth, int TargetWidth, bool StartSignedness, bool TargetSignedness) : RValueExpressionNode(Tokens, new NubIntType(TargetSignedness, TargetWidth))
    {
        public ExpressionNode Value { get; init; } = Value;
        public int StartWidth { get; init; } = StartWidth;
        public int TargetWidth { get; init; } = TargetWidth;
        public bool StartSignedness { get; init; } = StartSignedness;
        public bool TargetSignedness { get; init; } = TargetSignedness;

        public override IEnumerable<Node> Children()
        {
            yield return Value;
        }
    }

    /// <summary>
    /// The result type is NubFloatType(TargetWidth), and StartWidth is only stored as data.
    /// </summary>
    public record ConvertFloatNode(List<Token> Tokens, ExpressionNode Value, int StartWidth, int TargetWidth) : RValueExpressionNode(Tokens, new NubFloatType(TargetWidth))
    {
        public ExpressionNode Value { get; init; } = Value;
        public int StartWidth { get; init; } = StartWidth;
        public int TargetWidth { get; init; } = TargetWidth;

        public override IEnumerable<Node> Children()
        {
            yield return Value;
        }
    }

    /// <summary>
    /// The result type is always NubStringType, whatever the operand's type.
    /// </summary>
    public record ConvertCStringToStringNode(List<Token> Tokens, ExpressionNode Value) : RValueExpressionNode(Tokens, new NubStringType())
    {
        public ExpressionNode Value { get; init; } = Value;

        public override IEnumerable<Node> Children()
        {
            yield return Value;
        }
    }
}
