/*
 * Slice over an element type, printed with an empty bracket prefix. Two slices are equal when
 * their element types are equal, and the hash is built from that same element type.
 */
namespace NubLang.Ast;

public class NubSliceType(NubType elementType) : NubType
{
    public NubType ElementType { get; } = elementType;

    public override string ToString() => "[]" + ElementType?.ToString();

    public override bool Equals(NubType? other) => other is NubSliceType f && ElementType.Equals(f.ElementType);

    public override int GetHashCode() => HashCode.Combine(typeof(NubSliceType), ElementType);
}
