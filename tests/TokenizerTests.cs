/*
 * Checks the tokenizer on small sources. Each test builds a Tokenizer from a file name and text,
 * calls Tokenize, then compares the Tokens list with expected records that carry one-based line
 * and column spans, and reads the Diagnostics list. One case covers ordinary tokens plus a bad
 * character, the other an unclosed string.
 */
using NubLang.Diagnostics;
using NubLang.Syntax;

namespace NubLang.Tests;

public class TokenizerTests
{
    [Fact]
    public void Tokenize_GivesTokensWithSpans_AndGoesOnAfterABadCharacter()
    {
        // Spans end one column past the last character. "module" covers columns 1 to 6 and ends at
        // 7, and 0x1F covers columns 13 to 16, ends at 17 and carries radix 16. The trailing line
        // comment yields no token.
        var tokenizer = new Tokenizer("a.nub", "module \"main\"\nlet x: u8 = 0x1F // note\n$ 2.5 ==");
        tokenizer.Tokenize();

        Assert.Equal(
        [
            new SymbolToken(new SourceSpan("a.nub", new(1, 1), new(1, 7)), Symbol.Module),
            new StringLiteralToken(new SourceSpan("a.nub", new(1, 8), new(1, 14)), "main"),
            new SymbolToken(new SourceSpan("a.nub", new(2, 1), new(2, 4)), Symbol.Let),
            new IdentifierToken(new SourceSpan("a.nub", new(2, 5), new(2, 6)), "x"),
            new SymbolToken(new SourceSpan("a.nub", new(2, 6), new(2, 7)), Symbol.Colon),
            new IdentifierToken(new SourceSpan("a.nub", new(2, 8), new(2, 10)), "u8"),
            new SymbolToken(new SourceSpan("a.nub", new(2, 11), new(2, 12)), Symbol.Assign),
            new IntLiteralToken(new SourceSpan("a.nub", new(2, 13), new(2, 17)), "0x1F", 16),
            new FloatLiteralToken(new SourceSpan("a.nub", new(3, 3), new(3, 6)), "2.5"),
            new SymbolToken(new SourceSpan("a.nub", new(3, 7), new(3, 9)), Symbol.Equal),
        ], tokenizer.Tokens);

        // The '$' yields no token, only an error with a zero-width span at its own column.
        // Tokenizing resumes after it, so 2.5 and == still follow.
        var diagnostic = Assert.Single(tokenizer.Diagnostics);
        Assert.Equal(DiagnosticSeverity.Error, diagnostic.Severity);
        Assert.Equal("Unknown token '$'", diagnostic.Message);
        Assert.Equal(new SourceSpan("a.nub", new(3, 1), new(3, 1)), diagnostic.Span);
    }

    [Fact]
    public void Tokenize_ReportsAnUnclosedString_AndCountsTheNewlineThatEndsItOnce()
    {
        var tokenizer = new Tokenizer("a.nub", "\"open\nnext");
        tokenizer.Tokenize();

        Assert.Equal(
        [
            new StringLiteralToken(new SourceSpan("a.nub", new(1, 1), new(1, 6)), "open"),
            new IdentifierToken(new SourceSpan("a.nub", new(2, 1), new(2, 5)), "next"),
        ], tokenizer.Tokens);
        var diagnostic = Assert.Single(tokenizer.Diagnostics);
        Assert.Equal("Unclosed string literal", diagnostic.Message);
        Assert.Equal(new SourceSpan("a.nub", new(1, 6), new(1, 6)), diagnostic.Span);
    }
}
