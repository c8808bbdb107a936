/*
 * Syntax node for a slice type, keeping its tokens and element type.
 */
using System.Collections.Generic;

namespace NubLang.Syntax
{
    public record SliceTypeSyntax(List<Token> Tokens, TypeSyntax BaseType) : TypeSyntax(Tokens);
}
