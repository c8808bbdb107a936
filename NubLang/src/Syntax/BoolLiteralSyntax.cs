/*
 * Expression node holding a boolean literal value together with its source tokens.
 */
using System.Collections.Generic;

namespace NubLang.Syntax;

public record BoolLiteralSyntax(List<Token> Tokens, bool Value) : ExpressionSyntax(Tokens);
