/*
 * Wraps a function call so that it can stand as a statement, with the call as its sole child.
 */
using System.Diagnostics.CodeAnalysis;
using NubLang.Syntax;

namespace NubLang.Ast;

[SuppressMessage("ReSharper", "InconsistentNaming")]
public record StatementFuncCallNode(List<Token> Tokens, FuncCallNode FuncCall) : StatementNode(Tokens)
{
    public override IEnumerable<Node> Children()
    {
        yield return FuncCall;
    }
}
