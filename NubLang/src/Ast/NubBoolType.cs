/*
 * Boolean type with no state, so all instances compare equal and hash alike.
 */
namespace NubLang.Ast;

public class NubBoolType: NubType
{
    public override string ToString() => "bool";

    public override bool Equals(NubType? other) => other is NubBoolType;

    public override int GetHashCode() => HashCode.Combine(typeof(NubBoolType));
}
