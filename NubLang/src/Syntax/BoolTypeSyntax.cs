/*
 * Syntax node for the boolean type, holding only the tokens it spans.
 */
using System.Collections.Generic;

namespace NubLang.Syntax
{
    public record BoolTypeSyntax(List<Token> Tokens) : TypeSyntax(Tokens);
}
