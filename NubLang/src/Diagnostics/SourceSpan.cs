namespace NubLang.Diagnostics;

/// <summary>
/// Lines and columns start at 1; End is the position after the last character.
/// </summary>
public record SourceSpan(string FileName, SourceLocation Start, SourceLocation End);

public record struct SourceLocation(int Line, int Column);
