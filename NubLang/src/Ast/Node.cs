using NubLang.Syntax;

namespace NubLang.Ast;

/// <summary>
/// Base of every checked node; Tokens are the source tokens the node was built from.
/// </summary>
public abstract record Node(List<Token> Tokens)
{
    public abstract IEnumerable<Node> Children();
}

public abstract record DefinitionNode(List<Token> Tokens) : Node(Tokens);
