/*
 * A function signature that carries the module, name, extern symbol, parameters and return type.
 */
using System.Diagnostics.CodeAnalysis;
using NubLang.Syntax;

namespace NubLang.Ast;

[SuppressMessage("ReSharper", "InconsistentNaming")]
public record FuncPrototypeNode(List<Token> Tokens, string Module, string Name, string ExternSymbol,
    List<FuncParameterNode> Parameters, NubType ReturnType) : Node(Tokens)
{
    public override IEnumerable<Node> Children()
    {
        // Only the parameters are children; the return type is not yielded.
        return Parameters;
    }
}
