/*
 * Syntax node holding the ordered Values expressions of an array initializer.
 */
namespace NubLang.Syntax;

public record ArrayInitializerSyntax(List<Token> Tokens, List<ExpressionSyntax> Values)
    : ExpressionSyntax(Tokens);
