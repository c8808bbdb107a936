/*
 * Statement node wrapping one expression so it can stand as a statement.
 */
namespace NubLang.Syntax;

public record StatementExpressionSyntax(List<Token> Tokens, ExpressionSyntax Expression) 
    : StatementSyntax(Tokens) {
    public ExpressionSyntax Expression { get; init; } = Expression;
}
