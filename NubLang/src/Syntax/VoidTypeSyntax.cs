/*
 * Type node that carries no data beyond its source tokens.
 */
using System.Collections.Generic;

namespace NubLang.Syntax;

public record VoidTypeSyntax(List<Token> Tokens) : TypeSyntax(Tokens);
