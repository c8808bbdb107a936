/*
 * Syntax node for indexing the Target expression with an Index expression.
 */
namespace NubLang.Syntax;

public record ArrayIndexAccessSyntax(List<Token> Tokens, ExpressionSyntax Target, ExpressionSyntax Index) : ExpressionSyntax(Tokens);
