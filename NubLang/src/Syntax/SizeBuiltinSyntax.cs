/*
 * Expression node whose only operand is a type syntax rather than a value expression.
 */
using System;
using System.Collections.Generic;

namespace NubLang.Syntax;

public record SizeBuiltinSyntax(List<Token> Tokens, TypeSyntax Type) : ExpressionSyntax(Tokens);
