/*
 * Statement node holding element and index names; traversal yields the target expression, then the
 * body block.
 */
using NubLang.Syntax;

namespace NubLang.Ast;
public record ForConstArrayNode(List<Token> Tokens, string ElementName, string IndexName, ExpressionNode Target, BlockNode Body) : StatementNode(Tokens) {
    public override IEnumerable<Node?> Children() {
        yield return Target; yield return Body;
    }
}
