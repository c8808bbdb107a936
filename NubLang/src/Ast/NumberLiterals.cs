using NubLang.Syntax;

namespace NubLang.Ast;

/// <summary>
/// Record equality compares Tokens by list reference, not by content, so two nodes parsed from
/// separate token lists are unequal even with the same Value.
/// </summary>
public record I16LiteralNode(List<Token> Tokens, short Value) : RValueExpressionNode(Tokens, new NubIntType(true, 16))
{
    // return empty array if no direct children exist
    public override IEnumerable<Node> Children() => Array.Empty<Node>();
}

/// <summary>
/// Value's C# type fixes the range, so a literal outside int range cannot be stored here and must
/// be rejected or retyped before construction.
/// </summary>
public record I32LiteralNode(List<Token> Tokens, int Value) : RValueExpressionNode(Tokens, new NubIntType(true, 32))
{
    // return empty array if no direct children exist
    public override IEnumerable<Node> Children() => Array.Empty<Node>();
}

public record I64LiteralNode(List<Token> Tokens, long Value) : RValueExpressionNode(Tokens, new NubIntType(true, 64))
{
    // return empty array if no direct children exist
    public override IEnumerable<Node> Children() => Array.Empty<Node>();
}

public record U8LiteralNode(List<Token> Tokens, byte Value) : RValueExpressionNode(Tokens, new NubIntType(false, 8))
{
    // return empty array if no direct children exist
    public override IEnumerable<Node> Children() => Array.Empty<Node>();
}

public record U16LiteralNode(List<Token> Tokens, ushort Value) : RValueExpressionNode(Tokens, new NubIntType(false, 16))
{
    // return empty array if no direct children exist
    public override IEnumerable<Node> Children() => Array.Empty<Node>();
}

public record U32LiteralNode(List<Token> Tokens, uint Value) : RValueExpressionNode(Tokens, new NubIntType(false, 32))
{
    // return empty array if no direct children exist
    public override IEnumerable<Node> Children() => Array.Empty<Node>();
}

/// <summary>
/// Value holds the full 64-bit unsigned range, up to 18446744073709551615, which I64LiteralNode
/// cannot.
/// </summary>
public record U64LiteralNode(List<Token> Tokens, ulong Value) : RValueExpressionNode(Tokens, new NubIntType(false, 64))
{
    // return empty array if no direct children exist
    public override IEnumerable<Node> Children() => Array.Empty<Node>();
}

/// <summary>
/// Value is already rounded to single precision, so 0.1 stored here differs from the same literal
/// in Float64LiteralNode.
/// </summary>
public record Float32LiteralNode(List<Token> Tokens, float Value) : RValueExpressionNode(Tokens, new NubFloatType(32))
{
    // return empty array if no direct children exist
    public override IEnumerable<Node> Children() => Array.Empty<Node>();
}

public record Float64LiteralNode(List<Token> Tokens, double Value) : RValueExpressionNode(Tokens, new NubFloatType(64))
{
    // return empty array if no direct children exist
    public override IEnumerable<Node> Children() => Array.Empty<Node>();
}
