/*
 * Variable declaration that carries a name, a declared type and an optional initializer
 * expression.
 */
using System;
using System.Collections.Generic;
using NubLang.Syntax;

namespace NubLang.Ast;

public record VariableDeclarationNode(List<Token> Tokens, string Name, ExpressionNode Assignment, NubType Type) : StatementNode(Tokens)
{
    public override IEnumerable<Node> Children() {
        // A declaration with no initializer yields no children, and Type is never yielded.
        if (Assignment is not null)
            yield return Assignment;
    }
}
