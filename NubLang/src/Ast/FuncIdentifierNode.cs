/*
 * Leaf rvalue node naming a function by module, name and extern symbol; it yields no children.
 */
using NubLang.Syntax;

namespace NubLang.Ast;

public record class FuncIdentifierNode(
    List<Token> Tokens,
    NubType Type,
    string Module,
    string Name,
    string ExternSymbol) : RValueExpressionNode(Tokens, Type)
{
    public override IEnumerable<Node> Children() => [];
}
