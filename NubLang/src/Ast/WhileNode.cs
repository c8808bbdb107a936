/*
 * While loop whose children are the condition, visited first, and then the body block.
 */
using System.Collections.Generic;
using NubLang.Syntax;

namespace NubLang.Ast;

public record WhileNode(List<Token> Tokens, ExpressionNode Condition, BlockNode Body) : StatementNode(Tokens)
{
    public override IEnumerable<Node> Children() {
        yield return Condition;
        yield return Body;
    }
}
