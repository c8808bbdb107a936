/*
 * Statement node holding an ordered list of nested statements plus its tokens.
 */
namespace NubLang.Syntax;

public record BlockSyntax(List<Token> Tokens, List<StatementSyntax> Statements) 
    : StatementSyntax(Tokens) {
    public List<StatementSyntax> Statements { get; init; } = Statements;
}
