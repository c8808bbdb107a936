/*
 * Statement node that returns the value of a single expression.
 */
namespace NubLang.Syntax;

public record ReturnSyntax(List<Token> Tokens, ExpressionSyntax Value) 
    : StatementSyntax(Tokens) {
    public ExpressionSyntax Value { get; init; } = Value;
}
