/*
 * Token holding an identifier's source span and its text.
 */
using NubLang.Diagnostics;
using System;

namespace NubLang.Syntax
{
    public record IdentifierToken(SourceSpan Span, string Value) : Token(Span);
}
