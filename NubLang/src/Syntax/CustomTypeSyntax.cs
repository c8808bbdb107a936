/*
 * Syntax node naming a type by a module string and a name string.
 */
using System.Collections.Generic;

namespace NubLang.Syntax
{
    public record CustomTypeSyntax(List<Token> Tokens, string Module, string Name) : TypeSyntax(Tokens);
}
