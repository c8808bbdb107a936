/*
 * Abstract statement subtype for terminal statements such as return; it adds no members.
 */
using System.Diagnostics.CodeAnalysis;
using NubLang.Syntax;

namespace NubLang.Ast;

[SuppressMessage("ReSharper", "InconsistentNaming")]
public abstract record TerminalStatementNode(List<Token> Tokens) : StatementNode(Tokens);
