/*
 * Struct type identified by its module and name. The field list plays no part in equality, hashing
 * or mangling, so replacing it through the setter leaves how the type compares unchanged.
 */
namespace NubLang.Ast;

public class NubStructType(string module, string name, List<NubStructFieldType> fields) : NubType
{
    public string Module { get; } = module;
    public string Name { get; } = name;
    public List<NubStructFieldType> Fields { get; set; } = fields;

    public override string ToString() => Module + "::" + Name;

    public override bool Equals(NubType? other) => other is NubStructType f && Name == f.Name && Module == f.Module;

    public override int GetHashCode() => HashCode.Combine(typeof(NubStructType), Module, Name);
}

/// <summary>
/// One field of a struct: its name, its type, and whether it has a default value.
/// </summary>
public class NubStructFieldType(string name, NubType type, bool hasDefaultValue)
{
    public string Name { get; } = name;
    public NubType Type { get; } = type;
    public bool HasDefaultValue { get; } = hasDefaultValue;
}
