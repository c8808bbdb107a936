/*
 * Splits source text into tokens and collects errors as diagnostics instead of stopping at the
 * first one. Tokenize resets state and walks the content with Peek and Next, skipping whitespace
 * and // comments. Every other starting character goes to ParseToken, which consumes a whole
 * identifier, keyword, boolean, number, string or symbol. The resulting token's span runs from its
 * first character to the position just after it. ParseToken reports errors by throwing
 * TokenizerException; Tokenize records the diagnostic, skips one character and carries on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NubLang.Diagnostics;

namespace NubLang.Syntax;

public sealed class Tokenizer(string fileName, string content)
{
    private readonly string _fileName = fileName;
    private readonly string _content = content;

    /// <summary>
    /// _index is the offset into _content, and _line and _column are the 1-based position used for
    /// spans and diagnostics. Next advances index and column together; only the newline branch in
    /// Tokenize changes _line.
    /// </summary>
    private int _index = 0;
    private int _line = 1;
    private int _column = 1;

    /// <summary>
    /// Looked up only after a full identifier has been read. "true" and "false" are not here;
    /// ParseToken turns them into boolean literals.
    /// </summary>
    private static readonly Dictionary<string, Symbol> Keywords = new()
    {
        { "func", Symbol.Func },
        { "if", Symbol.If },
        { "else", Symbol.Else },
        { "while", Symbol.While },
        { "for", Symbol.For },
        { "in", Symbol.In },
        { "break", Symbol.Break },
        { "continue", Symbol.Continue },
        { "return", Symbol.Return },
        { "struct", Symbol.Struct },
        { "let", Symbol.Let },
        { "extern", Symbol.Extern },
        { "module", Symbol.Module },
        { "export", Symbol.Export },
        { "import", Symbol.Import },
        { "defer", Symbol.Defer },
        { "enum", Symbol.Enum },
    };

    /// <summary>
    /// Arrays as keys compare by reference, so this dictionary cannot be searched by content. It is
    /// only enumerated to build OrderedSymbols.
    /// </summary>
    private static readonly Dictionary<char[], Symbol> Symbols = new()
    {
        // Double-character symbols
        { ['=', '='], Symbol.Equal },
        { ['!', '='], Symbol.NotEqual },
        { ['<', '='], Symbol.LessThanOrEqual },
        { ['>', '='], Symbol.GreaterThanOrEqual },
        { ['<', '<'], Symbol.LeftShift },
        { ['>', '>'], Symbol.RightShift },
        { ['&', '&'], Symbol.And },
        { ['|', '|'], Symbol.Or },
        { [':', ':'], Symbol.DoubleColon },

        // Single-character symbols
        { [':'], Symbol.Colon },
        { ['('], Symbol.OpenParen },
        { [')'], Symbol.CloseParen },
        { ['{'], Symbol.OpenBrace },
        { ['}'], Symbol.CloseBrace },
        { ['['], Symbol.OpenBracket },
        { [']'], Symbol.CloseBracket },
        { [','], Symbol.Comma },
        { ['.'], Symbol.Period },
        { ['='], Symbol.Assign },
        { ['<'], Symbol.LessThan },
        { ['>'], Symbol.GreaterThan },
        { ['+'], Symbol.Plus },
        { ['-'], Symbol.Minus },
        { ['*'], Symbol.Star },
        { ['/'], Symbol.ForwardSlash },
        { ['!'], Symbol.Bang },
        { ['^'], Symbol.Caret },
        { ['&'], Symbol.Ampersand },
        { [';'], Symbol.Semi },
        { ['%'], Symbol.Percent },
        { ['|'], Symbol.Pipe },
        { ['@'], Symbol.At },
        { ['?'], Symbol.QuestionMark },

    };

    /// <summary>
    /// Sorted longest first so two-character symbols are tried before their one-character prefixes.
    /// Thus "==" becomes Equal rather than two Assign tokens.
    /// </summary>
    private static readonly (char[] Key, Symbol Value)[] OrderedSymbols = [.. Symbols
        .OrderByDescending(kvp => kvp.Key.Length)
        .Select(kvp => (kvp.Key, kvp.Value))];

    /// <summary>
    /// Tokenize clears both lists first, so a repeat call replaces earlier results instead of
    /// appending to them.
    /// </summary>
    public List<Diagnostic> Diagnostics { get; } = [];

    public List<Token> Tokens { get; } = [];

    public void Tokenize()
    {
        Diagnostics.Clear();
        Tokens.Clear();

        _index = 0;
        _line = 1;
        _column = 1;

        while (Peek() is not null)
        {
            try
            {
                char current = Peek() ?? throw new TokenizerException(
                    Diagnostic.Error("Tried to peek but peeked null").Build()
                );

                // Whitespace
                if (char.IsWhiteSpace(current))
                {
                    // The column is set to 0 because the Next call below raises it to 1, the first
                    // column of the new line.
                    if (current == '\n')
                    {
                        _line++;
                        _column = 0;
                    }

                    Next();
                    continue;
                }

                // Comments
                if (current == '/' && Peek(1) == '/')
                {
                    // Skip to the end of the line
                    while (Peek() is not null && Peek() != '\n')
                    {
                        Next();
                    }

                    // The newline ending the comment is left unread so the whitespace branch
                    // counts it as a new line.
                    continue;
                }

                // No whitespace, no comments
                Tokens.Add(ParseToken(current, _line, _column));
            }
            catch (TokenizerException ex)
            {
                // One character is skipped so the loop cannot retry the same failing input
                // forever. The throw may already have consumed part of the token.
                Diagnostics.Add(ex.Diagnostic);
                Next();
            }
        }
    }

    /// <summary>
    /// lineStart and columnStart are captured before anything is consumed, so each span starts at
    /// the token's first character. The order of checks matters: letters, then digits, then quotes,
    /// then symbols.
    /// </summary>
    private Token ParseToken(char current, int lineStart, int columnStart)
    {
        // Parse identifier / keyword
        if (char.IsLetter(current) || current == '_')
        {
            string identifier = string.Empty;

            // A digit can continue an identifier but never start one, since leading digits go to
            // the number branch. For example, "x1_y" is one identifier.
            while (Peek() is not null && (char.IsLetterOrDigit(Peek()!.Value) || Peek() == '_'))
            {
                identifier += Peek();
                Next();
            }

            // Is it a language keyword?
            if (Keywords.TryGetValue(identifier, out Symbol value))
            {
                return new SymbolToken(CreateSpan(lineStart, columnStart), value);
            }

            if (identifier == "true" || identifier == "false")
            {
                // Convert.ToBoolean parses "true" and "false" case-insensitively, and only these
                // two exact spellings reach this line.
                return new BoolLiteralToken(CreateSpan(lineStart, columnStart), Convert.ToBoolean(identifier));
            }

            // No? Just a regular identifier then
            return new IdentifierToken(CreateSpan(lineStart, columnStart), identifier);
        }

        // Is it a number?
        if (char.IsDigit(current))
        {
            string number = string.Empty;

            // Check for hex/binary prefix
            if (current == '0' && Peek(1) == 'x')
            {
                // The "0x" prefix stays in the token text and base 16 is passed alongside, so
                // "0x1F" gives text "0x1F" with base 16. Only a lowercase x is recognised.
                number += "0x";
                Next(); // skip 0
                Next(); // skip x

                while (Peek() is not null && Uri.IsHexDigit(Peek() ?? 'x'))
                {
                    number += Peek();
                    Next();
                }

                // A length of 2 or less means only the prefix was read, as in "0xg".
                if (number.Length <= 2)
                {
                    throw new TokenizerException(
                        Diagnostic
                            .Error("Invalid hex literal, no digits found")
                            .At(_fileName, _line, _column)
                            .Build()
                    );
                }

                return new IntLiteralToken(CreateSpan(lineStart, columnStart), number, 16);
            }

            if (current == '0' && Peek(1) == 'b')
            {
                number += "0b";
                Next(); // skip 0
                Next(); // skip b

                // Any character other than 0 or 1 ends the literal. "0b102" yields "0b10", and the
                // main loop then reads "2" as a separate decimal int.
                while (Peek() is '0' or '1')
                {
                    number += Peek();
                    Next();
                }

                if (number.Length <= 2)
                {
                    throw new TokenizerException(
                        Diagnostic
                            .Error("Invalid binary literal, no digits found")
                            .At(_fileName, _line, _column)
                            .Build()
                    );
                }

                return new IntLiteralToken(CreateSpan(lineStart, columnStart), number, 2);
            }

            // Decimal literals take digits and at most one period. "1.5" and "1." become floats;
            // "1.2.3" throws at the second period, after which the period is skipped and "3" is
            // read as an int.
            bool isFloat = false;

            while (Peek() is not null)
            {
                char currentDigit = Peek() ?? throw new TokenizerException(
                    Diagnostic.Error("Tried to peek but peeked null").Build()
                );

                if (currentDigit == '.')
                {
                    if (isFloat)
                    {
                        throw new TokenizerException(
                            Diagnostic
                                .Error("More than one period found in float literal")
                                .At(_fileName, _line, _column)
                                .Build()
                        );
                    }

                    isFloat = true;
                    number += currentDigit;
                    Next();
                }
                else if (char.IsDigit(currentDigit))
                {
                    number += currentDigit;
                    Next();
                }
                else
                {
                    break;
                }
            }

            return isFloat ? new FloatLiteralToken(CreateSpan(lineStart, columnStart), number)
                          : new IntLiteralToken(CreateSpan(lineStart, columnStart), number, 10);
        }

        // String literals
        if (current == '"')
        {
            // The opening quote is consumed and neither quote appears in Value. Every character up
            // to the closing quote is copied as it stands.
            Next();
            string stringLiteral = string.Empty;

            while (true)
            {
                char? currentString = Peek();

                // Reaching the end of the content inside a string throws, and Tokenize records
                // that diagnostic.
                if (currentString is null)
                {
                    throw new TokenizerException(
                        Diagnostic
                            .Error("Unclosed string literal")
                            .At(_fileName, _line, _column)
                            .Build()
                    );
                }

                if (currentString == '\n')
                {
                    // The string is reported and kept; the newline is not consumed, so the main
                    // loop counts it.
                    Diagnostics.Add(Diagnostic.Error("Unclosed string literal").At(_fileName, _line, _column).Build());
                    break;
                }

                if (currentString == '"')
                {
                    // The closing quote is consumed so the span ends just after it.
                    Next();
                    break;
                }

                stringLiteral += currentString;
                Next();
            }

            return new StringLiteralToken(CreateSpan(lineStart, columnStart), stringLiteral);
        }

        // Symbols
        foreach ((char[] key, Symbol symbol) in OrderedSymbols)
        {
            // Each key's characters are compared with the upcoming ones through Peek(i), and a
            // mismatch moves on to the next key. For example, "<5" fails "<=" and "<<" at the
            // second character and then matches "<".
            for (int i = 0; i < key.Length; i++)
            {
                char? next = Peek(i);
                if (next is null || next != key[i])
                {
                    break;
                }

                if (i == key.Length - 1)
                {
                    // Input is consumed only once the whole key has matched, so a failed longer
                    // key leaves the position untouched for the shorter keys.
                    for (int n = 0; n <= i; n++)
                    {
                        Next();
                    }

                    return new SymbolToken(CreateSpan(lineStart, columnStart), symbol);
                }
            }
        }

        // Reached for characters matching no rule, such as '#'. Tokenize then skips that
        // character.
        throw new TokenizerException(
            Diagnostic
                .Error($"Unknown token '{current}'")
                .At(_fileName, _line, _column)
                .Build()
        );
    }

    private SourceSpan CreateSpan(int lineStart, int columnStart)
    {
        // The end is the current position, one past the token's last character. For example, "let"
        // at column 1 spans (1,1) to (1,4).
        return new SourceSpan(_fileName, new(lineStart, columnStart), new(_line, _column));
    }

    private char? Peek(int offset = 0)
    {
        // Returns null past the end of the content, which both lookahead and the main loop treat
        // as end of input.
        return _index + offset < _content.Length ? _content[_index + offset] : null;
    }

    private void Next()
    {
        _index++;
        _column++;
    }
}
