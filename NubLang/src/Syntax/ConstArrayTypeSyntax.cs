/*
 * Syntax node for an array type with a fixed element count stored as a long.
 */
using System.Collections.Generic;

namespace NubLang.Syntax
{
    public record ConstArrayTypeSyntax(List<Token> Tokens, TypeSyntax BaseType, long Size) : TypeSyntax(Tokens);
}
