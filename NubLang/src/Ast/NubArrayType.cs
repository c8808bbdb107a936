/*
 * Array type of unknown length over one element type. Equality and the hash both follow the
 * element type, so two such arrays with equal element types are equal.
 */
namespace NubLang.Ast;

public class NubArrayType(NubType elementType) : NubType
{
    public NubType ElementType { get; } = elementType;

    public override string ToString() => $"[?]{ElementType}";

    public override bool Equals(NubType? other) => other is NubArrayType f && ElementType.Equals(f.ElementType);

    public override int GetHashCode() => HashCode.Combine(typeof(NubArrayType), ElementType);
}
