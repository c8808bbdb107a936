/*
 * Three severity levels, whose underlying values run from Info through Warning up to Error.
 */
using System.Diagnostics.CodeAnalysis;

namespace NubLang.Diagnostics;

public enum DiagnosticSeverity
{
    Info,
    Warning,
    Error
}
