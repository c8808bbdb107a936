/*
 * Abstract base record for expression nodes, passing its tokens to SyntaxNode.
 */
namespace NubLang.Syntax;

using System.Collections.Generic;

public abstract record ExpressionSyntax(List<Token> Tokens) : SyntaxNode(Tokens);
