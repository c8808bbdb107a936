/*
 * Wraps one statement in a statement node whose only child is that statement.
 */
using NubLang.Syntax;

namespace NubLang.Ast;
public record DeferNode(List<Token> Tokens, StatementNode Statement) : StatementNode(Tokens) {
    public override IEnumerable<Node?> Children() {
        yield return Statement;
    }
}
