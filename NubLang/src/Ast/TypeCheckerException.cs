/*
 * Carries a diagnostic inside an exception and takes its message as the exception message.
 */
using NubLang.Diagnostics;

namespace NubLang.Ast;

public class TypeCheckerException : Exception
{
    public TypeCheckerException(Diagnostic diagnostic) : base(diagnostic.Message)
    {
        Diagnostic = diagnostic;
    }

    public Diagnostic Diagnostic { get; }
}
