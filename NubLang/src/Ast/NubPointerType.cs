/*
 * Pointer to a base type, printed with a caret prefix. Equality and the hash follow the base type,
 * so pointers to equal types are equal.
 */
namespace NubLang.Ast;

public sealed class NubPointerType(NubType baseType) : NubType
{
    public NubType BaseType { get; } = baseType;

    public override string ToString() => "^" + BaseType?.ToString();

    public override bool Equals(NubType? other) => other is NubPointerType f && BaseType.Equals(f.BaseType);

    public override int GetHashCode() => HashCode.Combine(GetType(), BaseType);
}
