/*
 * The unary operators as parsed, with the same names in the same order as the typed-tree unary
 * enum.
 */
namespace NubLang.Syntax;

public enum UnaryOperatorSyntax
{
    Negate,
    Invert
}
