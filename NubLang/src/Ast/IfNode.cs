/*
 * Conditional statement whose optional else branch is either a nested if, forming an else-if
 * chain, or a plain block.
 */
using System.Collections.Generic;
using NubLang.Syntax;

namespace NubLang.Ast;

public record IfNode(List<Token> Tokens, ExpressionNode Condition, BlockNode Body, Variant<IfNode, BlockNode>? Else) : StatementNode(Tokens)
{
    public override IEnumerable<Node> Children() {
        yield return Condition;
        yield return Body;
        // Match returns whichever case the else branch holds, as a Node.
        if (Else is not null)
            yield return Else.Value.Match<Node>(x => x, x => x);
    }
}
