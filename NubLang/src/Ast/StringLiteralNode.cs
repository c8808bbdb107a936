/*
 * Leaf literal expressions store their value and get a fixed type from the record kind: string, C
 * string or 8-bit integer. None of them report any children.
 */
using NubLang.Syntax;

namespace NubLang.Ast;
public record StringLiteralNode(List<Token> Tokens, string Value) : RValueExpressionNode(Tokens, new NubStringType()) {
    public override IEnumerable<Node?> Children() => [];
}

public record CStringLiteralNode(List<Token> Tokens, string Value) : RValueExpressionNode(Tokens, new NubCStringType()) {
    public override IEnumerable<Node?> Children() => [];
}

public record I8LiteralNode(List<Token> Tokens, sbyte Value) : RValueExpressionNode(Tokens, new NubIntType(true, 8)) {
    public override IEnumerable<Node?> Children() => [];
}
