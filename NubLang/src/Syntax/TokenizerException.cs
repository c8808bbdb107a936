/*
 * Carries a Diagnostic out of ParseToken so Tokenize can record it.
 */
using System;
using NubLang.Diagnostics;

namespace NubLang.Syntax;

public class TokenizerException(Diagnostic diagnostic) : Exception(diagnostic.Message)
{
    public Diagnostic Diagnostic { get; } = diagnostic;
}
