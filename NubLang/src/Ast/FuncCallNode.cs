/*
 * Function call rvalue node made of a callee expression and its argument expressions.
 */
using NubLang.Syntax;

namespace NubLang.Ast;

public record class FuncCallNode(
    List<Token> Tokens,
    NubType Type,
    ExpressionNode Expression,
    List<ExpressionNode> Parameters) : RValueExpressionNode(Tokens, Type)
{
    public override IEnumerable<Node> Children()
    {
        // The callee comes first, then each argument in list order.
        yield return Expression;
        foreach (ExpressionNode param in Parameters)
            yield return param;
    }
}
