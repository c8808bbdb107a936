/*
 * String literal node holding its text value and source tokens.
 */
using System.Collections.Generic;

namespace NubLang.Syntax;

public record StringLiteralSyntax(List<Token> Tokens, string Value) : ExpressionSyntax (Tokens);
