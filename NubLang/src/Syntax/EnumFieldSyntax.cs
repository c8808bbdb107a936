/*
 * One named enum member carrying an explicit long value and its tokens.
 */
namespace NubLang.Syntax;

public record EnumFieldSyntax(List<Token> Tokens, string Name, long Value) 
    : SyntaxNode(Tokens) {
    public string Name { get; init; } = Name;
    public long Value { get; init; } = Value;
}
