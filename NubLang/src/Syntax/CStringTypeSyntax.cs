/*
 * Syntax node for the C-string type, holding only the tokens it spans.
 */
using System.Collections.Generic;

namespace NubLang.Syntax
{
    public record CStringTypeSyntax(List<Token> Tokens) : TypeSyntax(Tokens);
}
