/*
 * Binary rvalue expression node holding a left operand, an operator and a right operand.
 */
using NubLang.Syntax;

namespace NubLang.Ast;

public record class BinaryExpressionNode(
    List<Token> Tokens,
    NubType Type,
    ExpressionNode Left,
    BinaryOperator Operator,
    ExpressionNode Right) : RValueExpressionNode(Tokens, Type)
{
    public override IEnumerable<Node> Children()
    {
        // Left is yielded before Right; the operator is a plain value, not a child node.
        yield return Left;
        yield return Right;
    }
}
