/*
 * Expression node that pairs a target type syntax with a value expression, plus its tokens.
 */
using System;
using System.Collections.Generic;

namespace NubLang.Syntax;

public record FloatToIntBuiltinSyntax(List<Token> Tokens, TypeSyntax Type, ExpressionSyntax Value) : ExpressionSyntax(Tokens);
