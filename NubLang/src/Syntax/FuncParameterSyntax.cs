/*
 * One named, typed function parameter; cloning copies shallowly, so Tokens and Type stay shared.
 */
using System.Collections.Generic;

namespace NubLang.Syntax;

public record FuncParameterSyntax(
    List<Token> Tokens, 
    string Name,
    TypeSyntax Type
) : SyntaxNode(Tokens)
{
    public override FuncParameterSyntax CloneNode()
    {
        return new FuncParameterSyntax(this);
    }
}
