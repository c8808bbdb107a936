/*
 * Named, typed struct field whose Value expression may be null.
 */
using System.Collections.Generic;

namespace NubLang.Syntax;

public record StructFieldSyntax(
    List<Token> Tokens, 
    string Name,
    TypeSyntax Type,
    ExpressionSyntax? Value
) : SyntaxNode(Tokens)
{
    public override StructFieldSyntax CloneNode()
    {
        // The clone is shallow, so it shares Tokens, Type and Value.
        return new StructFieldSyntax(this);
    }
}
