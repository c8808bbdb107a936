/*
 * Abstract base for every statement node, adding nothing beyond SyntaxNode.
 */
namespace NubLang.Syntax;

public abstract record StatementSyntax(List<Token> Tokens) : SyntaxNode(Tokens);
