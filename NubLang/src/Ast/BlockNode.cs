/*
 * A statement node that groups an ordered list of statements.
 */
using System.Diagnostics.CodeAnalysis;
using NubLang.Syntax;

namespace NubLang.Ast;

[SuppressMessage("ReSharper", "InconsistentNaming")]
public record BlockNode(List<Token> Tokens, List<StatementNode> Statements) : StatementNode(Tokens)
{
    public override IEnumerable<Node> Children()
    {
        // The statements are yielded in list order, and an empty block has no children.
        return Statements;
    }
}
