/*
 * Assignment statement whose children are the assigned target, which comes first in traversal, and
 * then the value expression.
 */
using System.Collections.Generic;
using NubLang.Syntax;

namespace NubLang.Ast;

public record AssignmentNode(List<Token> Tokens, LValueExpressionNode Target, ExpressionNode Value) : StatementNode(Tokens)
{
    public override IEnumerable<Node> Children() {
        yield return Target;
        yield return Value;
    }
}
