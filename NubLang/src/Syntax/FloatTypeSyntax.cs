/*
 * Type node that records an integer width along with its source tokens.
 */
using System.Collections.Generic;

namespace NubLang.Syntax;

public record FloatTypeSyntax(List<Token> Tokens, int Width) : TypeSyntax(Tokens);
