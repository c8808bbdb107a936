/*
 * Names the two unary operators a typed tree can hold.
 */
namespace NubLang.Ast;

public enum UnaryOperator
{
    Negate,
    Invert
}
