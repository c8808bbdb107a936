/*
 * Token records for string, boolean, float and symbol tokens, each tied to its source span; float
 * text stays as raw digits.
 */
using NubLang.Diagnostics;

namespace NubLang.Syntax;

#nullable enable

public record StringLiteralToken(SourceSpan Span, string Value) : Token(Span);

public record BoolLiteralToken(SourceSpan Span, bool Value) : Token(Span);

public record FloatLiteralToken(SourceSpan Span, string Value) : Token(Span);

public record SymbolToken(SourceSpan Span, Symbol Symbol) : Token(Span);

#nullable restore
