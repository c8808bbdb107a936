/*
 * A return statement, which is a terminal statement with an optional value expression.
 */
using System.Diagnostics.CodeAnalysis;
using NubLang.Syntax;

namespace NubLang.Ast;

[SuppressMessage("ReSharper", "InconsistentNaming")]
public record ReturnNode(List<Token> Tokens, ExpressionNode? Value) : TerminalStatementNode(Tokens)
{
    public override IEnumerable<Node> Children()
    {
        // A bare return yields no children.
        if (Value is not null) yield return Value;
    }
}
