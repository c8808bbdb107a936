/*
 * Records for compound expressions in the syntax tree: array, constant-array and slice indexing,
 * field access, dereference, address-of, and array and struct initializers. Each record keeps its
 * source tokens and type, and overrides Children to yield its subexpressions for tree walks.
 * AddressOfNode only accepts operands that derive from LValueExpressionNode.
 */
using NubLang.Syntax;

namespace NubLang.Ast;

public record ConstArrayInitializerNode(
    List<Token> Tokens,
    NubType Type,
    List<ExpressionNode> Values
) : RValueExpressionNode(Tokens, Type)
{
    /// <summary>
    /// Values is returned directly, so children come out in the list's element order.
    /// </summary>
    public override IEnumerable<Node> Children() => Values;
}

public record ArrayIndexAccessNode(
    List<Token> Tokens,
    NubType Type,
    ExpressionNode Target,
    ExpressionNode Index
) : LValueExpressionNode(Tokens, Type)
{
    /// <summary>
    /// Target is yielded before Index, so a traversal sees the indexed expression first.
    /// </summary>
    public override IEnumerable<Node> Children()
    {
        yield return Target;
        yield return Index;
    }
}

public record ConstArrayIndexAccessNode(
    List<Token> Tokens,
    NubType Type,
    ExpressionNode Target,
    ExpressionNode Index
) : LValueExpressionNode(Tokens, Type)
{
    public override IEnumerable<Node> Children()
    {
        yield return Target;
        yield return Index;
    }
}

public record SliceIndexAccessNode(
    List<Token> Tokens,
    NubType Type,
    ExpressionNode Target,
    ExpressionNode Index
) : LValueExpressionNode(Tokens, Type)
{
    public override IEnumerable<Node> Children()
    {
        yield return Target;
        yield return Index;
    }
}

public record AddressOfNode(
    List<Token> Tokens,
    NubType Type,
    LValueExpressionNode LValue
) : RValueExpressionNode(Tokens, Type)
{
    public override IEnumerable<Node> Children()
    {
        yield return LValue;
    }
}

public record StructFieldAccessNode(
    List<Token> Tokens,
    NubType Type,
    ExpressionNode Target,
    string Field
) : LValueExpressionNode(Tokens, Type)
{
    /// <summary>
    /// Field is a plain name rather than a node, so Target is the only child.
    /// </summary>
    public override IEnumerable<Node> Children()
    {
        yield return Target;
    }
}

public record StructInitializerNode(
    List<Token> Tokens,
    NubType Type,
    Dictionary<string, ExpressionNode> Initializers
) : RValueExpressionNode(Tokens, Type)
{
    /// <summary>
    /// Only the values are yielded, because field names are keys and not nodes. Their order follows
    /// Dictionary enumeration, which is not guaranteed to match source order.
    /// </summary>
    public override IEnumerable<Node> Children()
    {
        foreach (var (_, value) in Initializers)
            yield return value;
    }
}

public record DereferenceNode(
    List<Token> Tokens,
    NubType Type,
    ExpressionNode Target
) : LValueExpressionNode(Tokens, Type)
{
    public override IEnumerable<Node> Children()
    {
        yield return Target;
    }
}
