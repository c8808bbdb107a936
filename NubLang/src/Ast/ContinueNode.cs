/*
 * Continue statement inside a loop, a terminal statement that has no child nodes.
 */
using System.Collections.Generic;
using NubLang.Syntax;

namespace NubLang.Ast;

public record ContinueNode(List<Token> Tokens) : TerminalStatementNode(Tokens)
{
    public override IEnumerable<Node> Children() {
        return [];
    }
}
