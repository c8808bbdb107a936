/*
 * A function definition that pairs a prototype with an optional body block.
 */
using System.Diagnostics.CodeAnalysis;
using NubLang.Syntax;

namespace NubLang.Ast;

[SuppressMessage("ReSharper", "InconsistentNaming")]
public record FuncNode(List<Token> Tokens, FuncPrototypeNode Prototype, BlockNode? Body) : DefinitionNode(Tokens)
{
    public override IEnumerable<Node> Children()
    {
        yield return Prototype;
        // A null body yields only the prototype.
        if (Body is not null) yield return Body;
    }
}
