/*
 * Enum definition node holding an underlying type and a member list.
 */
namespace NubLang.Syntax;

public record EnumSyntax(List<Token> Tokens, string Name, bool Exported, TypeSyntax Type, List<EnumFieldSyntax> Fields) 
    : DefinitionSyntax(Tokens, Name, Exported) {
    public TypeSyntax Type { get; init; } = Type;
    public List<EnumFieldSyntax> Fields { get; init; } = Fields;

    /// <summary>
    /// The record copy constructor copies memberwise, so the clone shares the same Fields list.
    /// </summary>
    public override EnumSyntax CloneNode()
    {
        return new EnumSyntax(this);
    }
}
