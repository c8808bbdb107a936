/*
 * Array type of fixed length. Both the element type and the size decide equality and hashing, so
 * arrays of 4 and of 5 elements of one type differ.
 */
namespace NubLang.Ast;

public class NubConstArrayType(NubType elementType, long size): NubType
{
    public NubType ElementType { get; } = elementType;
    public long Size { get; } = size;

    public override string ToString() => $"[{Size}]{ElementType}";

    public override bool Equals(NubType? other) => other is NubConstArrayType f && ElementType.Equals(f.ElementType) && Size == f.Size;

    public override int GetHashCode() => HashCode.Combine(typeof(NubConstArrayType), ElementType, Size);
}
