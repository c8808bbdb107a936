/*
 * A named, typed function parameter.
 */
using System.Diagnostics.CodeAnalysis;
using NubLang.Syntax;

namespace NubLang.Ast;

[SuppressMessage("ReSharper", "InconsistentNaming")]
public record FuncParameterNode(List<Token> Tokens, string Name, NubType Type) : Node(Tokens)
{
    public override IEnumerable<Node> Children()
    {
        // This is a leaf node, so its name and type are not returned as children.
        return [];
    }
}
