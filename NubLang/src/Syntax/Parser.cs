/*
 * Turns a token list into a syntax tree by recursive descent, keeping its position in _index.
 * Parse reads the module header and imports, then definitions until the tokens run out. Any method
 * below reports a syntax error by throwing the ParseException built by Error; Parse catches it per
 * header or per definition, records the diagnostic and resumes through SkipToDefinition.
 * Expressions descend through the BinaryLevels table, then unary prefixes, postfix forms and
 * primaries. Every node gets the tokens it spanned through TokensFrom, so each parse method
 * records its start index before it consumes anything.
 */
using NubLang.Diagnostics;

namespace NubLang.Syntax;

public sealed class Parser
{
    /// <summary>
    /// Binary operators from the loosest level to the tightest; each level is left-associative.
    /// </summary>
    private static readonly Dictionary<Symbol, BinaryOperatorSyntax>[] BinaryLevels =
    [
        new() { { Symbol.Or, BinaryOperatorSyntax.LogicalOr } },
        new() { { Symbol.And, BinaryOperatorSyntax.LogicalAnd } },
        new()
        {
            { Symbol.Equal, BinaryOperatorSyntax.Equal },
            { Symbol.NotEqual, BinaryOperatorSyntax.NotEqual },
            { Symbol.LessThan, BinaryOperatorSyntax.LessThan },
            { Symbol.LessThanOrEqual, BinaryOperatorSyntax.LessThanOrEqual },
            { Symbol.GreaterThan, BinaryOperatorSyntax.GreaterThan },
            { Symbol.GreaterThanOrEqual, BinaryOperatorSyntax.GreaterThanOrEqual },
        },
        new() { { Symbol.Pipe, BinaryOperatorSyntax.BitwiseOr } },
        new() { { Symbol.Caret, BinaryOperatorSyntax.BitwiseXor } },
        new() { { Symbol.Ampersand, BinaryOperatorSyntax.BitwiseAnd } },
        new() { { Symbol.LeftShift, BinaryOperatorSyntax.LeftShift }, { Symbol.RightShift, BinaryOperatorSyntax.RightShift } },
        new() { { Symbol.Plus, BinaryOperatorSyntax.Plus }, { Symbol.Minus, BinaryOperatorSyntax.Minus } },
        new()
        {
            { Symbol.Star, BinaryOperatorSyntax.Multiply },
            { Symbol.ForwardSlash, BinaryOperatorSyntax.Divide },
            { Symbol.Percent, BinaryOperatorSyntax.Modulo },
        },
    ];

    /// <summary>
    /// Reserved type names map to built-in type nodes, e.g. u16 gives an unsigned 16-bit int type;
    /// any other identifier becomes a custom type.
    /// </summary>
    private static readonly Dictionary<string, Func<List<Token>, TypeSyntax>> NamedTypes = new()
    {
        { "i8", t => new IntTypeSyntax(t, true, 8) },
        { "i16", t => new IntTypeSyntax(t, true, 16) },
        { "i32", t => new IntTypeSyntax(t, true, 32) },
        { "i64", t => new IntTypeSyntax(t, true, 64) },
        { "u8", t => new IntTypeSyntax(t, false, 8) },
        { "u16", t => new IntTypeSyntax(t, false, 16) },
        { "u32", t => new IntTypeSyntax(t, false, 32) },
        { "u64", t => new IntTypeSyntax(t, false, 64) },
        { "f32", t => new FloatTypeSyntax(t, 32) },
        { "f64", t => new FloatTypeSyntax(t, 64) },
        { "bool", t => new BoolTypeSyntax(t) },
        { "string", t => new StringTypeSyntax(t) },
        { "cstring", t => new CStringTypeSyntax(t) },
        { "void", t => new VoidTypeSyntax(t) },
    };

    /// <summary>
    /// _tokens and _index belong to the current Parse call and are reset at its start, so one
    /// parser can be reused.
    /// </summary>
    private List<Token> _tokens = [];
    private int _index;

    public List<Diagnostic> Diagnostics { get; } = [];

    /// <summary>
    /// A syntax error is recorded, the parser skips to the next definition and goes on, so no
    /// exception leaves Parse. A file without a module line gets the module name "".
    /// </summary>
    public SyntaxTree Parse(List<Token> tokens)
    {
        // Clearing here means Diagnostics holds only the errors of the latest Parse.
        Diagnostics.Clear();
        _tokens = tokens;
        _index = 0;

        var moduleName = "";
        var imports = new List<string>();
        var definitions = new List<DefinitionSyntax>();

        try
        {
            // The header must open the file; a missing module keyword or name jumps straight to
            // the catch below.
            ExpectSymbol(Symbol.Module);
            moduleName = Expect<StringLiteralToken>("a module name").Value;
            while (TryExpectSymbol(Symbol.Import))
            {
                imports.Add(Expect<StringLiteralToken>("a module name").Value);
            }
        }
        catch (ParseException ex)
        {
            Diagnostics.Add(ex.Diagnostic);
            // SkipToDefinition always moves past at least one token, so it is called only when the
            // error did not leave the parser on a definition keyword, which would otherwise be
            // skipped.
            if (!IsDefinitionStart(Peek()))
            {
                SkipToDefinition(_index);
            }
        }

        // Each pass either adds a definition or skips at least one token, so the loop always
        // reaches the end of the input.
        while (Peek() is not null)
        {
            // The start is kept so recovery can count the braces the failed definition already
            // consumed.
            var start = _index;
            try
            {
                definitions.Add(ParseDefinition());
            }
            catch (ParseException ex)
            {
                Diagnostics.Add(ex.Diagnostic);
                SkipToDefinition(start);
            }
        }

        return new SyntaxTree(definitions, moduleName, imports);
    }

    /// <summary>
    /// Moves on to the next definition keyword outside any braces opened since
    /// <paramref name="start"/>, always past at least one token.
    /// </summary>
    private void SkipToDefinition(int start)
    {
        var depth = 0;
        // Replays braces the failed attempt consumed, e.g. after func f() { return struct failed,
        // depth is 1, so a struct keyword still inside that body is not taken as a new definition.
        for (var i = start; i < _index; i++)
        {
            depth += BraceDepthChange(_tokens[i]);
        }

        // Nothing was consumed, so one token is skipped to guarantee progress, with its brace
        // counted.
        if (_index == start)
        {
            depth += BraceDepthChange(Peek());
            _index++;
        }

        // Stops at the end of input, or at a definition keyword once every opened brace is closed;
        // stray closing braces push depth below zero, which still counts as outside.
        while (Peek() is { } token && !(depth <= 0 && IsDefinitionStart(token)))
        {
            depth += BraceDepthChange(token);
            _index++;
        }
    }

    private static bool IsDefinitionStart(Token? token) =>
        token is SymbolToken { Symbol: Symbol.Export or Symbol.Extern or Symbol.Func or Symbol.Struct or Symbol.Enum };

    private static int BraceDepthChange(Token? token) => token switch
    {
        SymbolToken { Symbol: Symbol.OpenBrace } => 1,
        SymbolToken { Symbol: Symbol.CloseBrace } => -1,
        _ => 0
    };

    private DefinitionSyntax ParseDefinition()
    {
        var start = _index;
        // export may come first on any definition and is recorded for structs, enums and functions
        // alike.
        var exported = TryExpectSymbol(Symbol.Export);

        if (TryExpectSymbol(Symbol.Struct))
        {
            var name = Expect<IdentifierToken>("a struct name").Value;
            var fields = ParseEntries(() =>
            {
                var fieldStart = _index;
                var fieldName = Expect<IdentifierToken>("a field name").Value;
                ExpectSymbol(Symbol.Colon);
                var type = ParseType();
                // A field may carry a default value after =.
                var value = TryExpectSymbol(Symbol.Assign) ? ParseExpression() : null;
                return new StructFieldSyntax(TokensFrom(fieldStart), fieldName, type, value);
            });
            return new StructSyntax(TokensFrom(start), name, exported, fields);
        }

        if (TryExpectSymbol(Symbol.Enum))
        {
            var name = Expect<IdentifierToken>("an enum name").Value;
            var type = TryExpectSymbol(Symbol.Colon) ? ParseType() : null;
            // nextValue carries across entries: an explicit value resets it and every entry then
            // takes it and increments, e.g. A, B = 10, C give 0, 10 and 11.
            var nextValue = 0L;
            var fields = ParseEntries(() =>
            {
                var fieldStart = _index;
                var fieldName = Expect<IdentifierToken>("a field name").Value;
                if (TryExpectSymbol(Symbol.Assign))
                {
                    // The explicit value must be an integer literal; IntValue reports one that
                    // does not fit i64.
                    nextValue = IntValue(Expect<IntLiteralToken>("an integer"));
                }

                return new EnumFieldSyntax(TokensFrom(fieldStart), fieldName, nextValue++);
            });
            return new EnumSyntax(TokensFrom(start), name, exported, type!, fields);
        }

        string? externSymbol = null;
        if (TryExpectSymbol(Symbol.Extern))
        {
            // extern must come after any export and before func.
            externSymbol = Expect<StringLiteralToken>("an extern symbol").Value;
        }

        // Reaching here means no struct, enum or extern matched, hence the combined message.
        ExpectSymbol(Symbol.Func, "func, struct or enum");
        var funcName = Expect<IdentifierToken>("a function name").Value;
        ExpectSymbol(Symbol.OpenParen);
        var parameters = ParseArguments(() =>
        {
            var parameterStart = _index;
            var parameterName = Expect<IdentifierToken>("a parameter name").Value;
            ExpectSymbol(Symbol.Colon);
            return new FuncParameterSyntax(TokensFrom(parameterStart), parameterName, ParseType());
        });

        // Without a colon the return type is void, with no tokens of its own.
        var returnType = TryExpectSymbol(Symbol.Colon) ? ParseType() : new VoidTypeSyntax([]);
        var prototype = new FuncPrototypeSyntax(TokensFrom(start), funcName, exported, externSymbol, parameters, returnType);
        // A function without a following brace gets a null body.
        var body = PeekSymbol(Symbol.OpenBrace) ? ParseBlock() : null;
        return new FuncSyntax(TokensFrom(start), prototype, body!);
    }

    /// <summary>
    /// Reads "{" entries "}", where a comma after each entry is optional.
    /// </summary>
    private List<T> ParseEntries<T>(Func<T> parseEntry)
    {
        ExpectSymbol(Symbol.OpenBrace);
        var entries = new List<T>();
        // At the end of input each entry parser's first Expect throws, so a missing } ends in an
        // error instead of looping.
        while (!TryExpectSymbol(Symbol.CloseBrace))
        {
            entries.Add(parseEntry());
            TryExpectSymbol(Symbol.Comma);
        }

        return entries;
    }

    /// <summary>
    /// Reads comma-separated entries up to and including ")", after the "(" has been read.
    /// </summary>
    private List<T> ParseArguments<T>(Func<T> parseEntry)
    {
        var entries = new List<T>();
        while (!TryExpectSymbol(Symbol.CloseParen))
        {
            // A comma is needed between entries, and a trailing one fails: in f(a,) the ) is
            // parsed as a further entry.
            if (entries.Count > 0)
            {
                ExpectSymbol(Symbol.Comma);
            }

            entries.Add(parseEntry());
        }

        return entries;
    }

    private TypeSyntax ParseType()
    {
        var start = _index;
        // ^T is a pointer and the inner type is parsed recursively, so ^^u8 nests twice.
        if (TryExpectSymbol(Symbol.Caret))
        {
            return new PointerTypeSyntax(TokensFrom(start), ParseType());
        }

        if (TryExpectSymbol(Symbol.OpenBracket))
        {
            // []T is a slice, [?]T an array, and [N]T a const array whose size is read as an i64,
            // e.g. [4]u8 has size 4.
            if (TryExpectSymbol(Symbol.CloseBracket))
            {
                return new SliceTypeSyntax(TokensFrom(start), ParseType());
            }

            if (TryExpectSymbol(Symbol.QuestionMark))
            {
                ExpectSymbol(Symbol.CloseBracket);
                return new ArrayTypeSyntax(TokensFrom(start), ParseType());
            }

            var size = Expect<IntLiteralToken>("an array size");
            ExpectSymbol(Symbol.CloseBracket);
            var baseType = ParseType();
            return new ConstArrayTypeSyntax(TokensFrom(start), baseType, IntValue(size));
        }

        if (TryExpectSymbol(Symbol.Func))
        {
            ExpectSymbol(Symbol.OpenParen);
            // Function types list their parameter types only, without names.
            var parameters = ParseArguments(ParseType);

            var returnType = TryExpectSymbol(Symbol.Colon) ? ParseType() : new VoidTypeSyntax([]);
            return new FuncTypeSyntax(TokensFrom(start), parameters, returnType);
        }

        var name = Expect<IdentifierToken>("a type").Value;
        // Built-in names are matched first, so they are never read as a module name before ::.
        if (NamedTypes.TryGetValue(name, out var namedType))
        {
            return namedType(TokensFrom(start));
        }

        // Module::Type names a type in another module; a bare name is passed with a null module.
        if (TryExpectSymbol(Symbol.DoubleColon))
        {
            var typeName = Expect<IdentifierToken>("a type name").Value;
            return new CustomTypeSyntax(TokensFrom(start), name, typeName);
        }

        return new CustomTypeSyntax(TokensFrom(start), null!, name);
    }

    private BlockSyntax ParseBlock()
    {
        var start = _index;
        ExpectSymbol(Symbol.OpenBrace);
        var statements = new List<StatementSyntax>();
        // At the end of input ParseStatement fails on a missing expression, so an unclosed block
        // is an error rather than an endless loop.
        while (!TryExpectSymbol(Symbol.CloseBrace))
        {
            statements.Add(ParseStatement());
        }

        return new BlockSyntax(TokensFrom(start), statements);
    }

    private StatementSyntax ParseStatement()
    {
        var statement = ParseStatementWithoutSemicolon();
        // A semicolon is optional after any statement.
        TryExpectSymbol(Symbol.Semi);
        return statement;
    }

    private StatementSyntax ParseStatementWithoutSemicolon()
    {
        var start = _index;
        // Blocks and ifs are only peeked here because ParseBlock and ParseIf consume their own
        // opening token.
        if (PeekSymbol(Symbol.OpenBrace))
        {
            return ParseBlock();
        }

        if (PeekSymbol(Symbol.If))
        {
            return ParseIf();
        }

        if (TryExpectSymbol(Symbol.Let))
        {
            var name = Expect<IdentifierToken>("a variable name").Value;
            // let allows the type, the value, both or neither.
            var type = TryExpectSymbol(Symbol.Colon) ? ParseType() : null;
            var value = TryExpectSymbol(Symbol.Assign) ? ParseExpression() : null;
            return new VariableDeclarationSyntax(TokensFrom(start), name, type, value);
        }

        if (TryExpectSymbol(Symbol.While))
        {
            var condition = ParseExpression();
            return new WhileSyntax(TokensFrom(start), condition, ParseBlock());
        }

        if (TryExpectSymbol(Symbol.For))
        {
            var elementName = Expect<IdentifierToken>("a variable name").Value;
            // for x, i in t names an index after the comma; without one the index name is null.
            var indexName = TryExpectSymbol(Symbol.Comma) ? Expect<IdentifierToken>("a variable name").Value : null;
            ExpectSymbol(Symbol.In);
            var target = ParseExpression();
            return new ForSyntax(TokensFrom(start), elementName, indexName!, target, ParseBlock());
        }

        if (TryExpectSymbol(Symbol.Return))
        {
            // A return directly before }, ; or the end of input carries no value; anything else is
            // parsed as its value, even on the next line.
            var value = Peek() is null || PeekSymbol(Symbol.CloseBrace) || PeekSymbol(Symbol.Semi) ? null : ParseExpression();
            return new ReturnSyntax(TokensFrom(start), value!);
        }

        if (TryExpectSymbol(Symbol.Break))
        {
            return new BreakSyntax(TokensFrom(start));
        }

        if (TryExpectSymbol(Symbol.Continue))
        {
            return new ContinueSyntax(TokensFrom(start));
        }

        if (TryExpectSymbol(Symbol.Defer))
        {
            // The deferred statement is parsed without its semicolon, so the enclosing
            // ParseStatement consumes it once for the whole defer.
            return new DeferSyntax(TokensFrom(start), ParseStatementWithoutSemicolon());
        }

        // Any other statement begins as an expression; a following = makes it an assignment
        // target, otherwise it stands alone, as a call does.
        var expression = ParseExpression();
        if (TryExpectSymbol(Symbol.Assign))
        {
            var value = ParseExpression();
            return new AssignmentSyntax(TokensFrom(start), expression, value);
        }

        return new StatementExpressionSyntax(TokensFrom(start), expression);
    }

    private IfSyntax ParseIf()
    {
        var start = _index;
        ExpectSymbol(Symbol.If);
        var condition = ParseExpression();
        var body = ParseBlock();
        Variant<IfSyntax, BlockSyntax>? @else = null;
        if (TryExpectSymbol(Symbol.Else))
        {
            // else if recurses, so a chain builds nested IfSyntax nodes.
            @else = PeekSymbol(Symbol.If) ? ParseIf() : ParseBlock();
        }

        return new IfSyntax(TokensFrom(start), condition, body, @else);
    }

    private ExpressionSyntax ParseExpression(int level = 0)
    {
        // Past the tightest level the operand is a unary expression.
        if (level == BinaryLevels.Length)
        {
            return ParseUnary();
        }

        var start = _index;
        // Each level parses its operands one level tighter and folds its own operators left to
        // right, e.g. a - b - c gives (a - b) - c, and 1 + 2 * 3 gives 1 + (2 * 3) because * sits
        // deeper.
        var left = ParseExpression(level + 1);
        while (Peek() is SymbolToken symbolToken && BinaryLevels[level].TryGetValue(symbolToken.Symbol, out var op))
        {
            _index++;
            var right = ParseExpression(level + 1);
            // TokensFrom(start) grows with each fold, so every binary node spans from its first
            // operand.
            left = new BinaryExpressionSyntax(TokensFrom(start), left, op, right);
        }

        return left;
    }

    private ExpressionSyntax ParseUnary()
    {
        var start = _index;
        // Prefix operators recurse into ParseUnary, so -!x and &-x nest, and their operand stops
        // before any binary operator.
        if (TryExpectSymbol(Symbol.Minus))
        {
            var operand = ParseUnary();
            return new UnaryExpressionSyntax(TokensFrom(start), UnaryOperatorSyntax.Negate, operand);
        }

        if (TryExpectSymbol(Symbol.Bang))
        {
            var operand = ParseUnary();
            return new UnaryExpressionSyntax(TokensFrom(start), UnaryOperatorSyntax.Invert, operand);
        }

        if (TryExpectSymbol(Symbol.Ampersand))
        {
            var target = ParseUnary();
            return new AddressOfSyntax(TokensFrom(start), target);
        }

        return ParsePostfix();
    }

    private ExpressionSyntax ParsePostfix()
    {
        var start = _index;
        // Postfix forms chain in any order, e.g. a.b[0](x)^, each wrapping the previous result and
        // spanning from the primary's start.
        var expression = ParsePrimary();
        while (true)
        {
            if (TryExpectSymbol(Symbol.OpenParen))
            {
                // The opening parenthesis is already consumed, as ParseArguments requires.
                var parameters = ParseArguments(() => ParseExpression());
                expression = new FuncCallSyntax(TokensFrom(start), expression, parameters);
            }
            else if (TryExpectSymbol(Symbol.OpenBracket))
            {
                var index = ParseExpression();
                ExpectSymbol(Symbol.CloseBracket);
                expression = new ArrayIndexAccessSyntax(TokensFrom(start), expression, index);
            }
            else if (TryExpectSymbol(Symbol.Period))
            {
                var member = Expect<IdentifierToken>("a member name").Value;
                expression = new MemberAccessSyntax(TokensFrom(start), expression, member);
            }
            else if (PeekSymbol(Symbol.Caret) && !IsXor())
            {
                _index++;
                expression = new DereferenceSyntax(TokensFrom(start), expression);
            }
            else
            {
                return expression;
            }
        }
    }

    /// <summary>
    /// A caret is xor when the next token stands on its line and can start an operand; otherwise
    /// it dereferences, as in "p^.x", "p^ = 1" and "f(p^)".
    /// </summary>
    private bool IsXor()
    {
        // Called with _index on the caret, so Peek(1) is the token after it, e.g. a ^ b on one
        // line is xor, while p^ at a line's end followed by b on the next is a dereference.
        var caret = _tokens[_index];
        return Peek(1) is { } next
               && next.Span.Start.Line == caret.Span.End.Line
               && next is IntLiteralToken or FloatLiteralToken or StringLiteralToken or BoolLiteralToken or IdentifierToken
                   or SymbolToken { Symbol: Symbol.OpenParen or Symbol.OpenBracket or Symbol.Minus or Symbol.Bang or Symbol.Ampersand or Symbol.Struct or Symbol.At };
    }

    private ExpressionSyntax ParsePrimary()
    {
        var start = _index;
        // At the end of input Error reports at the last token.
        var token = Peek() ?? throw Error("Expected an expression");
        switch (token)
        {
            case IntLiteralToken intLiteral:
                _index++;
                // The literal keeps its text and base rather than a converted value, so no range
                // check happens here.
                return new IntLiteralSyntax(TokensFrom(start), IntLiteralText(intLiteral), intLiteral.Base);
            case FloatLiteralToken floatLiteral:
                _index++;
                return new FloatLiteralSyntax(TokensFrom(start), floatLiteral.Value);
            case StringLiteralToken stringLiteral:
                _index++;
                return new StringLiteralSyntax(TokensFrom(start), stringLiteral.Value);
            case BoolLiteralToken boolLiteral:
                _index++;
                return new BoolLiteralSyntax(TokensFrom(start), boolLiteral.Value);
            case IdentifierToken identifier:
                _index++;
                // name::name is a module-qualified identifier; a lone name is local.
                if (TryExpectSymbol(Symbol.DoubleColon))
                {
                    var name = Expect<IdentifierToken>("a name").Value;
                    return new ModuleIdentifierSyntax(TokensFrom(start), identifier.Value, name);
                }

                return new LocalIdentifierSyntax(TokensFrom(start), identifier.Value);
        }

        if (TryExpectSymbol(Symbol.OpenParen))
        {
            // Parentheses only group: the inner expression is returned with no node of its own,
            // and its tokens exclude the parentheses.
            var expression = ParseExpression();
            ExpectSymbol(Symbol.CloseParen);
            return expression;
        }

        if (TryExpectSymbol(Symbol.OpenBracket))
        {
            var values = new List<ExpressionSyntax>();
            while (!TryExpectSymbol(Symbol.CloseBracket))
            {
                values.Add(ParseExpression());
                // Commas between array elements are optional, so [1 2 3] is accepted.
                TryExpectSymbol(Symbol.Comma);
            }

            return new ArrayInitializerSyntax(TokensFrom(start), values);
        }

        if (TryExpectSymbol(Symbol.Struct))
        {
            // struct T { ... } names the type; struct { ... } leaves it null.
            var type = PeekSymbol(Symbol.OpenBrace) ? null : ParseType();
            var initializers = new Dictionary<string, ExpressionSyntax>();
            ParseEntries(() =>
            {
                var field = Expect<IdentifierToken>("a field name");
                ExpectSymbol(Symbol.Assign);
                // A repeated field is reported at its second name token, e.g. struct { x = 1, x =
                // 2 } fails at the second x.
                if (!initializers.TryAdd(field.Value, ParseExpression()))
                {
                    throw Error($"Field {field.Value} is initialized twice", field);
                }

                return field;
            });
            return new StructInitializerSyntax(TokensFrom(start), type!, initializers);
        }

        if (TryExpectSymbol(Symbol.At))
        {
            var builtin = Expect<IdentifierToken>("a builtin name");
            ExpectSymbol(Symbol.OpenParen);
            var type = ParseType();
            ExpressionSyntax? value = null;
            // interpret and floatToInt take a type and a value, size takes a type only, and any
            // other name is rejected before the closing parenthesis is read.
            if (builtin.Value is "interpret" or "floatToInt")
            {
                ExpectSymbol(Symbol.Comma);
                value = ParseExpression();
            }
            else if (builtin.Value is not "size")
            {
                throw Error($"Unknown builtin @{builtin.Value}", builtin);
            }

            ExpectSymbol(Symbol.CloseParen);
            // The default arm is floatToInt, since every other name was rejected or matched above.
            return builtin.Value switch
            {
                "size" => new SizeBuiltinSyntax(TokensFrom(start), type),
                "interpret" => new InterpretBuiltinSyntax(TokensFrom(start), type, value!),
                _ => new FloatToIntBuiltinSyntax(TokensFrom(start), type, value!),
            };
        }

        throw Error("Expected an expression");
    }

    /// <summary>
    /// Text that Convert.ToInt64(text, base) accepts: a binary literal loses its "0b" prefix.
    /// </summary>
    private static string IntLiteralText(IntLiteralToken token) => token.Base == 2 ? token.Value[2..] : token.Value;

    private long IntValue(IntLiteralToken token)
    {
        try
        {
            // Base 16 text keeps its 0x prefix because Convert.ToInt64 accepts one for base 16 but
            // none for base 2. For bases 2 and 16 it reads the bits as two's complement, so
            // 0xFFFFFFFFFFFFFFFF gives -1; base 10 text past the i64 range throws
            // OverflowException.
            return Convert.ToInt64(IntLiteralText(token), token.Base);
        }
        catch (OverflowException)
        {
            // The error points at the literal itself, not at the current position.
            throw Error($"Integer {token.Value} does not fit i64", token);
        }
    }

    /// <summary>
    /// Covers tokens from start up to but not including the current one; a node built before
    /// anything is consumed gets an empty list.
    /// </summary>
    private List<Token> TokensFrom(int start) => _tokens.GetRange(start, _index - start);

    /// <summary>
    /// Null at or past the end, which every caller treats as the end of input.
    /// </summary>
    private Token? Peek(int offset = 0) => _index + offset < _tokens.Count ? _tokens[_index + offset] : null;

    private bool PeekSymbol(Symbol symbol) => Peek() is SymbolToken token && token.Symbol == symbol;

    private bool TryExpectSymbol(Symbol symbol)
    {
        if (!PeekSymbol(symbol))
        {
            return false;
        }

        _index++;
        return true;
    }

    private void ExpectSymbol(Symbol symbol, string? description = null)
    {
        if (!TryExpectSymbol(symbol))
        {
            // Without a description the message names the enum member, e.g. Expected CloseParen.
            throw Error($"Expected {description ?? symbol.ToString()}");
        }
    }

    private T Expect<T>(string description) where T : Token
    {
        if (Peek() is not T token)
        {
            // On failure nothing is consumed, so the error points at the unexpected token.
            throw Error($"Expected {description}");
        }

        _index++;
        return token;
    }

    /// <summary>
    /// Positioned at the given token, else at the current one, or at the last token at the end of
    /// the input.
    /// </summary>
    private ParseException Error(string message, Token? at = null)
    {
        var builder = Diagnostic.Error(message);
        // The span is a single point at the chosen token's start; with no tokens at all the
        // diagnostic has no span.
        if ((at ?? Peek() ?? _tokens.LastOrDefault()) is { } token)
        {
            builder.At(token.Span.FileName, token.Span.Start.Line, token.Span.Start.Column);
        }

        // Error returns the exception instead of throwing it, so callers write throw Error(...)
        // and the compiler sees the throw.
        return new ParseException(builder.Build());
    }
}
