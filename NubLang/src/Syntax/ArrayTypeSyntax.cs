/*
 * Syntax node for an array type, keeping its source tokens and element type.
 */
using System.Collections.Generic;

namespace NubLang.Syntax
{
    public record ArrayTypeSyntax(List<Token> Tokens, TypeSyntax BaseType) : TypeSyntax(Tokens);
}
