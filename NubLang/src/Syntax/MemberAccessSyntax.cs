/*
 * Expression node that accesses a member, named by a string, on a target expression.
 */
using System.Collections.Generic;

namespace NubLang.Syntax;

public record MemberAccessSyntax (List<Token> Tokens, ExpressionSyntax Target, string Member) : ExpressionSyntax (Tokens);
