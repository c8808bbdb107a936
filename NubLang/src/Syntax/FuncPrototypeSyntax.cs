/*
 * Function signature with an optional extern symbol, its parameters and its return type.
 */
using System.Collections.Generic;

namespace NubLang.Syntax;

public record FuncPrototypeSyntax(
    List<Token> Tokens, 
    string Name,
    bool Exported,
    string? ExternSymbol,
    List<FuncParameterSyntax> Parameters,
    TypeSyntax ReturnType
) : SyntaxNode(Tokens)
{
    public override FuncPrototypeSyntax CloneNode()
    {
        // The clone is shallow, so the Parameters and Tokens lists stay shared with the original.
        return new FuncPrototypeSyntax(this);
    }
}
