/*
 * Type node holding an ordered list of parameter types and a single return type.
 */
using System.Collections.Generic;

namespace NubLang.Syntax;

public record FuncTypeSyntax(List<Token> Tokens, List<TypeSyntax> Parameters, TypeSyntax ReturnType) : TypeSyntax(Tokens);
