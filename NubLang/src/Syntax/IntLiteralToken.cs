/*
 * Token holding an integer literal's text as a string plus a separate base value.
 */
using NubLang.Diagnostics;
using System;

namespace NubLang.Syntax
{
    public record IntLiteralToken(SourceSpan Span, string Value, int Base) : Token(Span);
}
