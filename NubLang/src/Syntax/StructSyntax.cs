/*
 * Struct definition node with its field list.
 */
namespace NubLang.Syntax;

public record StructSyntax(List<Token> Tokens, string Name, bool Exported, List<StructFieldSyntax> Fields) 
    : DefinitionSyntax(Tokens, Name, Exported) {
    public List<StructFieldSyntax> Fields { get; init; } = Fields;

    /// <summary>
    /// The record copy constructor copies memberwise, so the clone shares the same Fields list.
    /// </summary>
    public override StructSyntax CloneNode()
    {
        return new StructSyntax(this);
    }
}
