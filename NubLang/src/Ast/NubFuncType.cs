/*
 * Function type built from an ordered parameter list and a return type. Two function types are
 * equal only when their return types match and their parameters match position by position.
 */
namespace NubLang.Ast;

public class NubFuncType(List<NubType> parameters, NubType returnType) : NubType
{
    public List<NubType> Parameters { get; } = parameters;
    public NubType ReturnType { get; } = returnType;

    public override string ToString() => $"func({string.Join(", ", Parameters)}): {ReturnType}";

    public override bool Equals(NubType? other) => other is NubFuncType f && ReturnType.Equals(f.ReturnType) && Parameters.SequenceEqual(f.Parameters);

    public override int GetHashCode()
    {
        HashCode hash = new();
        // The type tag, the return type and then each parameter feed the hash in order, which
        // keeps it consistent with the order-sensitive Equals.
        hash.Add(typeof(NubFuncType));
        hash.Add(ReturnType);
        foreach(NubType param in Parameters)
        {
            hash.Add(param);
        }
        return hash.ToHashCode();
     }
}
