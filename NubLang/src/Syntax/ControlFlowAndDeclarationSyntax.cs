/*
 * Immutable syntax-tree records for statements (conditionals, loops, break, continue, defer and
 * variable declarations), each passing its source tokens to StatementSyntax.
 */
namespace NubLang.Syntax;

using System.Collections.Generic;

/// <summary>
/// Else holds either a nested IfSyntax, which chains else-if branches, or a final block; it is null
/// when there is no else.
/// </summary>
public record IfSyntax(
    List<Token> Tokens, 
    ExpressionSyntax Condition,
    BlockSyntax Body,
    Variant<IfSyntax, BlockSyntax>? Else)
    : StatementSyntax(Tokens);

public record VariableDeclarationSyntax(
    List<Token> Tokens, 
    string Name, 
    TypeSyntax? ExplicitType,
    ExpressionSyntax? Assignment)
    : StatementSyntax(Tokens);

public record ContinueSyntax(
    List<Token> Tokens) 
    : StatementSyntax(Tokens);

public record BreakSyntax(
    List<Token> Tokens) 
    : StatementSyntax(Tokens);

public record DeferSyntax(
    List<Token> Tokens,
    StatementSyntax Statement) 
    : StatementSyntax(Tokens);
    
public record WhileSyntax(
    List<Token> Tokens,
    ExpressionSyntax Condition,
    BlockSyntax Body)
    : StatementSyntax(Tokens);
    
public record ForSyntax(
    List<Token> Tokens,
    string ElementName,
    string IndexName,
    ExpressionSyntax Target,
    BlockSyntax Body)
    : StatementSyntax(Tokens);
