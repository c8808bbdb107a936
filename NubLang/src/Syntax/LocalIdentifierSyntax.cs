/*
 * Syntax node that names an identifier by its Name string alone.
 */
namespace NubLang.Syntax;

public record LocalIdentifierSyntax(List<Token> Tokens, string Name) : ExpressionSyntax(Tokens);
