/*
 * Abstract base for statement nodes; it adds nothing to Node beyond the token list.
 */
using NubLang.Syntax;

namespace NubLang.Ast;

public abstract record StatementNode(List<Token> Tokens) : Node(Tokens);
