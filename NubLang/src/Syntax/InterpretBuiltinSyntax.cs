/*
 * Expression node that pairs a type syntax with a target expression operand.
 */
using System;
using System.Collections.Generic;

namespace NubLang.Syntax;

public record InterpretBuiltinSyntax(List<Token> Tokens, TypeSyntax Type, ExpressionSyntax Target) : ExpressionSyntax(Tokens);
