/*
 * String type with no state. All instances compare equal and share one hash.
 */
namespace NubLang.Ast;

public class NubStringType : NubType
{
    public override string ToString() => "string";

    public override bool Equals(NubType? other) => other is NubStringType;

    public override int GetHashCode() => HashCode.Combine(typeof(NubStringType));
}
