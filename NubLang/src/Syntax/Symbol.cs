/*
 * Kinds of symbol token: keywords first, then delimiters and punctuation, comparisons, and
 * arithmetic, bitwise and logical operators.
 */
namespace NubLang.Syntax;

public enum Symbol
{
    If,
    Else,
    While,
    For,
    In,
    Break,
    Continue,
    Return,
    Let,
    Defer,
    Func,
    Struct,
    Enum,
    Import,
    Module,
    Extern,
    Export,

    Colon,
    DoubleColon,

    OpenParen,
    CloseParen,
    OpenBrace,
    CloseBrace,
    OpenBracket,
    CloseBracket,
    Comma,
    Period,
    Assign,
    Bang,

    /// <summary>
    /// These comparison names match the comparison members of both binary operator enums.
    /// </summary>
    Equal,
    NotEqual,
    LessThan,
    LessThanOrEqual,
    GreaterThan,
    GreaterThanOrEqual,

    Plus,
    Minus,
    Star,
    ForwardSlash,
    Caret,
    Ampersand,
    Semi,
    Percent,
    LeftShift,
    RightShift,
    Pipe,
    And,
    Or,
    At,
    QuestionMark,
}
