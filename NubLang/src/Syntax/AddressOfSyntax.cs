/*
 * Syntax node for taking the address of a target expression, keeping its source tokens.
 */
using System.Collections.Generic;

namespace NubLang.Syntax;

public record AddressOfSyntax (List<Token> Tokens, ExpressionSyntax Target) : ExpressionSyntax (Tokens);
