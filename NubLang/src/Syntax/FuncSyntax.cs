/*
 * Function definition made of a prototype plus its body block.
 */
using System.Collections.Generic;

namespace NubLang.Syntax;

/// <summary>
/// The base Name and Exported are taken from Prototype at construction.
/// </summary>
public record FuncSyntax(
    List<Token> Tokens,
    FuncPrototypeSyntax Prototype,
    BlockSyntax Body
) : DefinitionSyntax(Tokens, Prototype.Name, Prototype.Exported)
{
    public override FuncSyntax CloneNode()
    {
        return new FuncSyntax(this);
    }
}
