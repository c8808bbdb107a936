/*
 * Syntax node calling the Expression result with the expressions in Parameters.
 */
namespace NubLang.Syntax;

public record FuncCallSyntax(List<Token> Tokens, ExpressionSyntax Expression, List<ExpressionSyntax> Parameters)
    : ExpressionSyntax(Tokens);
