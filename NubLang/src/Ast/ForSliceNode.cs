/*
 * Loop over a slice expression, binding each element and its index to the names given.
 */
using System.Collections.Generic;
using NubLang.Syntax;

namespace NubLang.Ast;

public record ForSliceNode(
    List<Token> Tokens,
    string ElementName,
    string IndexName,
    ExpressionNode Target,
    BlockNode Body
) : StatementNode(Tokens)
{
    /// <summary>
    /// The element and index names are plain strings, so only Target and Body are yielded.
    /// </summary>
    public override IEnumerable<Node> Children() {
        yield return Target;
        yield return Body;
    }
}
