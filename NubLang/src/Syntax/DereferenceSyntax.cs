/*
 * Expression node that dereferences a target expression; tokens pass to ExpressionSyntax.
 */
using System.Collections.Generic;

namespace NubLang.Syntax;

public record DereferenceSyntax(List<Token> Tokens, ExpressionSyntax Target) : ExpressionSyntax(Tokens);
