/*
 * Abstract base record that gives every token its source span.
 */
using NubLang.Diagnostics;
using System;

namespace NubLang.Syntax
{
    public abstract record Token(SourceSpan Span);
}
