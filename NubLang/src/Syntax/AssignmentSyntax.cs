/*
 * Statement node pairing an assignment target expression with the value expression assigned to it.
 */
namespace NubLang.Syntax;

public record AssignmentSyntax(List<Token> Tokens, ExpressionSyntax Target, ExpressionSyntax Value) 
    : StatementSyntax(Tokens) {
    public ExpressionSyntax Target { get; init; } = Target;
    public ExpressionSyntax Value { get; init; } = Value;
}
