/*
 * Type node that wraps one base type, which may itself be another type node.
 */
using System.Collections.Generic;

namespace NubLang.Syntax;

public record PointerTypeSyntax(List<Token> Tokens, TypeSyntax BaseType) : TypeSyntax(Tokens);
