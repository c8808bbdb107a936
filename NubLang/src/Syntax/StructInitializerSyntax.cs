/*
 * Struct initializer node whose field expressions are keyed by name in a Dictionary, so each name
 * appears once.
 */
using System.Collections.Generic;

namespace NubLang.Syntax;

public record StructInitializerSyntax(List<Token> Tokens, TypeSyntax StructType, Dictionary<string, ExpressionSyntax> Initializers) : ExpressionSyntax(Tokens);
