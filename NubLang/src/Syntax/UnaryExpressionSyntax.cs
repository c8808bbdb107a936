/*
 * Syntax node applying a single unary operator to one Operand expression.
 */
namespace NubLang.Syntax;

public record UnaryExpressionSyntax(List<Token> Tokens, UnaryOperatorSyntax Operator, ExpressionSyntax Operand)
    : ExpressionSyntax(Tokens);
