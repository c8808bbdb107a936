/*
 * Syntax node that names an identifier by a Module string and Name.
 */
namespace NubLang.Syntax;

public record ModuleIdentifierSyntax(List<Token> Tokens, string Module, string Name)
    : ExpressionSyntax(Tokens);
