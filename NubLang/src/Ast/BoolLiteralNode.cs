/*
 * Boolean literal rvalue node; it is a leaf and yields no children.
 */
using NubLang.Syntax;

namespace NubLang.Ast;

public record class BoolLiteralNode(List<Token> Tokens, NubType Type, bool Value) : RValueExpressionNode(Tokens, Type)
{
    public override IEnumerable<Node> Children() => [];
}
