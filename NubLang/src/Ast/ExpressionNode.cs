/*
 * Every expression record carries its tokens and a NubType. Lvalue and rvalue subclasses pass both
 * through unchanged, while intermediate expressions always have the void type.
 */
using NubLang.Syntax;

namespace NubLang.Ast;
public abstract record ExpressionNode(List<Token> Tokens, NubType Type) : Node(Tokens);

public abstract record LValueExpressionNode(List<Token> Tokens, NubType Type) : ExpressionNode(Tokens, Type);

public abstract record RValueExpressionNode(List<Token> Tokens, NubType Type) : ExpressionNode(Tokens, Type);

public abstract record IntermediateExpression(List<Token> Tokens) : ExpressionNode(Tokens, new NubVoidType());
