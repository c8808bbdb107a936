/*
 * Syntax node for the string type, holding only the tokens it spans.
 */
using System.Collections.Generic;

namespace NubLang.Syntax
{
    public record StringTypeSyntax(List<Token> Tokens) : TypeSyntax(Tokens);
}
