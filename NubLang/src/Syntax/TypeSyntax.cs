/*
 * Abstract base for every type node, passing its tokens up to SyntaxNode.
 */
using System.Collections.Generic;

namespace NubLang.Syntax;

public abstract record TypeSyntax(List<Token> Tokens) : SyntaxNode(Tokens);
