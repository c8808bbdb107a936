/*
 * Float literal node that keeps its value as text rather than a parsed number.
 */
using System.Collections.Generic;

namespace NubLang.Syntax;

public record FloatLiteralSyntax(List<Token> Tokens, string Value) : ExpressionSyntax(Tokens);
