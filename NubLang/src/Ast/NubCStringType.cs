/*
 * C string type with no state. Every instance compares equal to the others and shares one hash,
 * and it never equals the string type.
 */
namespace NubLang.Ast;

public class NubCStringType: NubType
{
    public override string ToString() => "cstring";

    public override bool Equals(NubType? other) => other is NubCStringType;

    public override int GetHashCode() => HashCode.Combine(typeof(NubCStringType));
}
