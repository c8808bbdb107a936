/*
 * Integer literal node that stores its digits as text alongside an integer Base.
 */
using System.Collections.Generic;

namespace NubLang.Syntax;

public record IntLiteralSyntax (List<Token> Tokens, string Value, int Base) : ExpressionSyntax (Tokens);
