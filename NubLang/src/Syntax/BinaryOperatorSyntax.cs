/*
 * The binary operators as parsed, with the same names in the same order as the typed-tree operator
 * enum.
 */
namespace NubLang.Syntax;

public enum BinaryOperatorSyntax
{
    Equal,
    NotEqual,
    GreaterThan,
    GreaterThanOrEqual,
    LessThan,
    LessThanOrEqual,
    LogicalAnd,
    LogicalOr,
    Plus,
    Minus,
    Multiply,
    Divide,
    Modulo,
    LeftShift,
    RightShift,
    BitwiseAnd,
    BitwiseXor,
    BitwiseOr
}
