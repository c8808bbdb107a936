/*
 * Base record for named definitions that carry an export flag alongside their tokens.
 */
using System.Collections.Generic;

namespace NubLang.Syntax;

public abstract record DefinitionSyntax(
    List<Token> Tokens,
    string Name,
    bool Exported
) : SyntaxNode(Tokens)
{
    public abstract override DefinitionSyntax CloneNode();
}
