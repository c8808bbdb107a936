/*
 * Unary rvalue expression node; its single child is the operand, while the operator is kept as a
 * value.
 */
using NubLang.Syntax;

namespace NubLang.Ast;

public record class UnaryExpressionNode(
    List<Token> Tokens,
    NubType Type,
    UnaryOperator Operator,
    ExpressionNode Operand) : RValueExpressionNode(Tokens, Type)
{
    public override IEnumerable<Node> Children()
    {
        yield return Operand;
    }
}
