/*
 * Exception carrying a parse Diagnostic and using its message as the exception message.
 */
using System;
using NubLang.Diagnostics;

namespace NubLang.Syntax;

public class ParseException(Diagnostic diagnostic) : Exception(diagnostic.Message)
{
    public Diagnostic Diagnostic { get; } = diagnostic;
}
