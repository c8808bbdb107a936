/*
 * Array initializer node used as an rvalue; its only children are the element expressions, in list
 * order.
 */
using NubLang.Syntax;

namespace NubLang.Ast;

public record ArrayInitializerNode(
    List<Token> Tokens,
    NubType Type,
    List<ExpressionNode> Values) : RValueExpressionNode(Tokens, Type)
{
    public override IEnumerable<Node> Children() => Values;
}
