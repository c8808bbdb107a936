/*
 * Holds an enum reference as a module and name pair in an intermediate expression that is built
 * with no type and has no child nodes.
 */
using System.Collections.Generic;

using NubLang.Syntax;


namespace NubLang.Ast
{
    public record EnumReferenceIntermediateNode(List<Token> Tokens, string Module, string Name) : IntermediateExpression(Tokens)
    {
        public string Module { get; init; } = Module;
        public string Name { get; init; } = Name;

        public override IEnumerable<Node> Children()
        {
            return [];
        }
    }
}
