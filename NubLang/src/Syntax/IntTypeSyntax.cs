/*
 * Type node that records a signedness flag and a width, plus its tokens.
 */
using System.Collections.Generic;

namespace NubLang.Syntax;

public record IntTypeSyntax(List<Token> Tokens, bool Signed, int Width) : TypeSyntax(Tokens);
