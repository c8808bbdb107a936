/*
 * Pairs a variable's name with its type as a record with value equality.
 */
namespace NubLang.Ast;

public record Variable(string Name, NubType Type);
