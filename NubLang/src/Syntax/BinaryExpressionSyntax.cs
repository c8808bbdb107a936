/*
 * Syntax node joining Left and Right operand expressions with one binary operator.
 */
namespace NubLang.Syntax;

public record BinaryExpressionSyntax(List<Token> Tokens, ExpressionSyntax Left, BinaryOperatorSyntax Operator, ExpressionSyntax Right)
    : ExpressionSyntax(Tokens);
