/*
 * Root syntax node record; the default CloneNode makes a shallow copy that keeps the runtime type.
 */
using System.Collections.Generic;

namespace NubLang.Syntax;

public abstract record SyntaxNode(
    List<Token> Tokens
)
{
    public virtual SyntaxNode CloneNode() => this with { };
}
