/*
 * Variable reference node; unlike the other nodes here it is an lvalue, and it yields no children.
 */
using NubLang.Syntax;

namespace NubLang.Ast;

public record class VariableIdentifierNode(List<Token> Tokens, NubType Type, string Name) : LValueExpressionNode(Tokens, Type)
{
    public override IEnumerable<Node> Children() => [];
}
