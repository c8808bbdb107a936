/*
 * Type-checks one module's syntax tree and turns it into a compilation unit of typed nodes. Check
 * first checks each function definition of the tree, then resolves the structs and function
 * prototypes of every module in the import set. Expressions are checked top-down, with an optional
 * expected type as a hint. The hint lets literals pick their width, and CheckExpression uses it to
 * add widening or slice conversions. A failing check throws TypeCheckerException. That exception
 * is caught per definition or per statement and collected in Diagnostics. Scopes live on a stack
 * that ScopeDisposer pops, and struct types are cached by module and name for the length of one
 * Check call.
 */
using System.Diagnostics;
using NubLang.Diagnostics;
using NubLang.Syntax;

namespace NubLang.Ast;

/// <summary>
/// Check resets the scope stack and both struct-type collections at its start but never clears
/// Diagnostics, so calling it again appends to the same list.
/// </summary>
public sealed class TypeChecker
{
    /// <summary>
    /// Holds errors caught from failed definitions and statements. It also holds the unknown-field
    /// errors and the uninitialized-field warnings that CheckStructInitializer adds directly
    /// without throwing.
    /// </summary>
    public List<Diagnostic> Diagnostics { get; } = [];

    private readonly SyntaxTree _syntaxTree;
    /// <summary>
    /// Keyed by module name. Besides the tree's imports it holds the tree's own module, so
    /// identifiers and custom types of the current module are looked up here like any import.
    /// </summary>
    private readonly Dictionary<string, Module> _importedModules;

    /// <summary>
    /// Stack.Peek throws InvalidOperationException on an empty stack. Every path that reads Scope
    /// must therefore run inside at least one root scope.
    /// </summary>
    private Scope Scope => _scopes.Peek();
    private readonly Stack<Scope> _scopes = new();
    /// <summary>
    /// Maps a struct's module and name to its resolved type for one Check call. ResolveCustomType
    /// stores a struct before its fields are filled, so a struct that refers to itself gets back
    /// the same instance.
    /// </summary>
    private readonly Dictionary<(string Module, string Name), NubType> _typeCache = [];
    /// <summary>
    /// Keys of structs whose fields are being resolved at the moment. ResolveCustomType removes a
    /// key in a finally block, so the key is removed even if its resolution throws.
    /// </summary>
    private readonly HashSet<(string Module, string Name)> _resolvingTypes = [];

    public TypeChecker(SyntaxTree syntaxTree, Dictionary<string, Module> modules)
    {
        _syntaxTree = syntaxTree;
        // Keeps only the given modules that the tree imports, plus the tree's own module. A name
        // qualified with any other module fails with "Module ... not found".
        _importedModules = modules
            .Where(x => syntaxTree.Imports.Contains(x.Key) || _syntaxTree.ModuleName == x.Key)
            .ToDictionary();
    }

    public CompilationUnit Check()
    {
        // Clears the state left by an earlier call. Struct types cached in one call are never
        // reused in the next.
        _scopes.Clear();
        _typeCache.Clear();
        _resolvingTypes.Clear();

        var funcDefinitions = new List<FuncNode>();
        // All function definitions share one root scope of the tree's module. Each function then
        // pushes its own subscope on top of it in CheckFuncDefinition.
        using (BeginRootScope(_syntaxTree.ModuleName))
            foreach (var functionSyntax in _syntaxTree.Definitions.OfType<FuncSyntax>())
            {
                // Statement errors are already caught inside CheckBlock. Mostly prototype errors
                // reach this catch, such as an unknown parameter type, and they drop the whole
                // function while the rest are still checked.
                try
                {
                    funcDefinitions.Add(CheckFuncDefinition(functionSyntax));
                }
                catch (TypeCheckerException te)
                {
                    Diagnostics.Add(te.Diagnostic);
                }
            }

        var importedStructs = new List<NubStructType>();
        var importedPrototypes = new List<FuncPrototypeNode>();
        // The import set includes the tree's own module, so its structs and prototypes also appear
        // in the imported lists.
        foreach (var (moduleName, module) in _importedModules)
        {
            // Each module gets its own root scope, so unqualified custom type names in its structs
            // and prototypes resolve against that module.
            using (BeginRootScope(moduleName))
            {
                // Structs
                foreach (var structSyntax in module.Structs(true))
                {
                    try
                    {
                        // Only whether a field has a default is recorded here. The default
                        // expression itself is checked later, in CheckStructInitializer, and only
                        // for initializers that leave the field out.
                        var checkedFields = structSyntax.Fields.Select(f => new NubStructFieldType(
                                f.Name, ResolveType(f.Type),
                                f.Value is not null))
                            .ToList();
                        // This struct type is built directly and not taken from _typeCache. Field
                        // types that name other structs still go through ResolveCustomType and its
                        // cache.
                        var nubStruct = new NubStructType(moduleName, structSyntax.Name, checkedFields);
                        importedStructs.Add(nubStruct);
                    }
                    catch (TypeCheckerException te)
                    {
                        Diagnostics.Add(te.Diagnostic);
                    }
                }

                // Functions
                foreach (var functionSyntax in module.Functions(true))
                {
                    try
                    {
                        // Imported functions contribute only their prototypes. Bodies are checked
                        // only for the definitions of this syntax tree, at the top of Check.
                        var nubNode = CheckFuncPrototype(functionSyntax.Prototype);
                        importedPrototypes.Add(nubNode);
                    }
                    catch (TypeCheckerException te)
                    {
                        Diagnostics.Add(te.Diagnostic);
                    }
                }
            }
        }

        return new CompilationUnit(funcDefinitions, importedStructs, importedPrototypes);
    }

    /// <summary>
    /// Pushes a child of the current scope. There must already be a scope on the stack, because
    /// Scope peeks it.
    /// </summary>
    private ScopeDisposer BeginScope()
    {
        _scopes.Push(Scope.SubScope());
        return new ScopeDisposer(this);
    }

    /// <summary>
    /// A root scope is created from the module name alone and is not derived from the current
    /// scope. Code checked inside it resolves names against that module without seeing the
    /// surrounding function's variables.
    /// </summary>
    private ScopeDisposer BeginRootScope(string moduleName)
    {
        _scopes.Push(new Scope(moduleName));
        return new ScopeDisposer(this);
    }

    /// <summary>
    /// The function scope holds the return type and the parameters. The body's CheckBlock pushes a
    /// further subscope beneath it, so body locals sit one level deeper than the parameters.
    /// </summary>
    private FuncNode CheckFuncDefinition(FuncSyntax node)
    {
        using (BeginScope())
        {
            var prototype = CheckFuncPrototype(node.Prototype);
            // Set before the body is checked so that CheckReturn, even from nested blocks, can
            // read it back through Scope.GetReturnType.
            Scope.SetReturnType(prototype.ReturnType);

            foreach (var parameter in prototype.Parameters)
            {
                Scope.DeclareVariable(new Variable(parameter.Name, parameter.Type));
            }

            // A function without a body yields a FuncNode with a null body, with only its
            // prototype checked.
            return new FuncNode(node.Tokens, prototype, node.Body is null ? null : CheckBlock(node.Body));
        }
    }

    private AssignmentNode CheckAssignment(AssignmentSyntax statement)
    {
        // The target is checked without a hint, and only an LValueExpressionNode result may be
        // assigned.
        if (CheckExpression(statement.Target) is not LValueExpressionNode target)
        {
            throw new TypeCheckerException(Diagnostic.Error("Cannot assign to an rvalue").At(statement).Build());
        }

        // The target's type is the hint, so for an i32 target the literal 5 becomes an
        // I32LiteralNode, and a narrower int value is widened by CheckExpression before the
        // comparison below.
        var value = CheckExpression(statement.Value, target.Type);
        if (value.Type != target.Type)
        {
            throw new TypeCheckerException(Diagnostic.Error($"Cannot assign {value.Type} to {target.Type}").At(statement.Value).Build());
        }

        return new AssignmentNode(statement.Tokens, target, value);
    }

    private IfNode CheckIf(IfSyntax statement)
    {
        // The condition gets no hint, so a bare integer literal here is checked as i64.
        var condition = CheckExpression(statement.Condition);
        var body = CheckBlock(statement.Body);
        Variant<IfNode, BlockNode>? @else = null;
        if (statement.Else.HasValue)
        {
            // An else-if is checked by a recursive call to CheckIf, so a chain of else-ifs becomes
            // IfNodes nested through their else branches.
            @else = statement.Else.Value.Match<Variant<IfNode, BlockNode>>(
                elif => CheckIf(elif),
                el => CheckBlock(el)
            );
        }

        return new IfNode(statement.Tokens, condition, body, @else);
    }

    private ReturnNode CheckReturn(ReturnSyntax statement)
    {
        ExpressionNode? value = null;
        if (statement.Value is not null)
        {
            // The function's return type comes from the scope set up in CheckFuncDefinition.
            var functionReturnType = Scope.GetReturnType();
            // The return value is checked with the function's return type as a hint, then compared
            // with it.
            value = CheckValue(statement.Value, functionReturnType!,
                type => $"Cannot return {type} from a function that returns {functionReturnType}");
        }

        // A bare return keeps a null value and is not compared with the function's return type.
        return new ReturnNode(statement.Tokens, value);
    }

    private StatementNode CheckStatementExpression(StatementExpressionSyntax statement)
    {
        // The whole expression is checked before its kind is tested, so an error inside it is
        // reported ahead of the "only function calls" error.
        if (CheckExpression(statement.Expression) is FuncCallNode funcCall)
        {
            return new StatementFuncCallNode(statement.Tokens, funcCall);
        }

        throw new TypeCheckerException(Diagnostic
            .Error("Expressions statements can only be function calls")
            .At(statement)
            .Build());
    }

    private VariableDeclarationNode CheckVariableDeclaration(VariableDeclarationSyntax statement)
    {
        // There are four cases. A type alone gives no initializer; an initializer alone infers the
        // type from its value; both check the value with the type as a hint and require a match;
        // neither is an error.
        NubType? explicitType = null;
        ExpressionNode? assignment = null;

        if (statement.ExplicitType is not null)
        {
            explicitType = ResolveType(statement.ExplicitType);
        }

        if (statement.Assignment is not null)
        {
            // The explicit type, which may be null, is the hint, so "x: u8 = 7" makes 7 a
            // U8LiteralNode and "x = 7" infers i64.
            assignment = CheckExpression(statement.Assignment, explicitType);
            if (explicitType is null)
            {
                explicitType = assignment.Type;
            }
            else if (assignment.Type != explicitType)
            {
                throw new TypeCheckerException(Diagnostic
                    .Error($"Cannot assign {assignment.Type} to variable of type {explicitType}")
                    .At(statement.Assignment)
                    .Build());
            }
        }

        if (explicitType is null)
        {
            throw new TypeCheckerException(Diagnostic
                .Error("Cannot infer type of variable " + statement.Name)
                .At(statement)
                .Build());
        }

        // The variable is declared only after its initializer is checked. While the initializer is
        // checked, its own name is not yet in this scope.
        Scope.DeclareVariable(new Variable(statement.Name, explicitType));
        return new VariableDeclarationNode(statement.Tokens, statement.Name, assignment, explicitType);
    }

    private WhileNode CheckWhile(WhileSyntax statement)
    {
        var condition = CheckExpression(statement.Condition);
        var body = CheckBlock(statement.Body);

        return new WhileNode(statement.Tokens, condition, body);
    }

    private StatementNode CheckFor(ForSyntax forSyntax)
    {
        // The target gets no hint. Only slices and const arrays pass, since both carry a length
        // the loop can use.
        var target = CheckExpression(forSyntax.Target);
        switch (target.Type)
        {
            case NubSliceType sliceType:
                {
                    // This scope holds the element and index variables and is popped when the case
                    // block ends, after the node is built.
                    using var _ = BeginScope();
                    Scope.DeclareVariable(new Variable(forSyntax.ElementName, sliceType.ElementType));
                    if (forSyntax.IndexName is not null)
                        Scope.DeclareVariable(new Variable(forSyntax.IndexName, new NubIntType(false, 64)));
                    var body = CheckBlock(forSyntax.Body);
                    return new ForSliceNode(forSyntax.Tokens, forSyntax.ElementName, forSyntax.IndexName, target, body);
                }
            case NubConstArrayType constArray:
                {
                    using var _ = BeginScope();
                    Scope.DeclareVariable(new Variable(forSyntax.ElementName, constArray.ElementType));
                    if (forSyntax.IndexName is not null)
                        Scope.DeclareVariable(new Variable(forSyntax.IndexName, new NubIntType(false, 64)));
                    var body = CheckBlock(forSyntax.Body);
                    return new ForConstArrayNode(forSyntax.Tokens, forSyntax.ElementName, forSyntax.IndexName, target,
                        body);
                }
            default:
                // Plain arrays and pointers end up here, because neither type carries a length.
                throw new TypeCheckerException(Diagnostic
                    .Error($"Cannot iterate over type {target.Type} which does not have size information")
                    .At(forSyntax.Target)
                    .Build());
        }
    }

    /// <summary>
    /// Parameter and return types resolve against the current scope's module, and Scope.Module is
    /// recorded as the prototype's module. Callers push a root scope of the defining module first.
    /// </summary>
    private FuncPrototypeNode CheckFuncPrototype(FuncPrototypeSyntax statement)
    {
        var parameters = statement.Parameters.Select(p =>
                new FuncParameterNode(p.Tokens, p.Name, ResolveType(p.Type)))
            .ToList();

        return new FuncPrototypeNode(statement.Tokens, Scope.Module, statement.Name, statement.ExternSymbol, parameters, ResolveType(statement.ReturnType));
    }

    private ExpressionNode CheckExpression(ExpressionSyntax node, NubType? expectedType = null)
    {
        // The first step builds a node from the syntax, passing the hint on to most kinds.
        // InterpretBuiltin checks its target with the hint and then replaces the result's type
        // through a record "with" copy. SizeBuiltin is always typed u64.
        ExpressionNode expression = node switch
        {
            AddressOfSyntax e => CheckAddressOf(e, expectedType),
            ArrayIndexAccessSyntax e => CheckArrayIndexAccess(e, expectedType),
            ArrayInitializerSyntax e => CheckArrayInitializer(e, expectedType),
            BinaryExpressionSyntax e => CheckBinaryExpression(e, expectedType),
            UnaryExpressionSyntax e => CheckUnaryExpression(e, expectedType),
            DereferenceSyntax e => CheckDereference(e, expectedType),
            FuncCallSyntax e => CheckFuncCall(e, expectedType),
            LocalIdentifierSyntax e => CheckLocalIdentifier(e, expectedType),
            ModuleIdentifierSyntax e => CheckModuleIdentifier(e, expectedType),
            BoolLiteralSyntax e => CheckBoolLiteral(e, expectedType),
            StringLiteralSyntax e => CheckStringLiteral(e, expectedType),
            IntLiteralSyntax e => CheckLiteral(e, e.Value, expectedType, () => CheckIntLiteral(e, expectedType)),
            FloatLiteralSyntax e => CheckLiteral(e, e.Value, expectedType, () => CheckFloatLiteral(e, expectedType)),
            MemberAccessSyntax e => CheckMemberAccess(e, expectedType),
            StructInitializerSyntax e => CheckStructInitializer(e, expectedType),
            InterpretBuiltinSyntax e =>
                CheckExpression(e.Target, expectedType) with { Type = ResolveType(e.Type) },
            SizeBuiltinSyntax e => new SizeBuiltinNode(node.Tokens, new NubIntType(false, 64), ResolveType(e.Type)),
            FloatToIntBuiltinSyntax e => CheckFloatToInt(e, expectedType),
            _ => throw new ArgumentOutOfRangeException(nameof(node))
        };

        // The second step adjusts the result to the hint. A const array becomes an array or a
        // slice, a narrower int or float is widened, and a cstring becomes a string. Any other
        // difference is left for the caller to reject.
        switch (expectedType)
        {
            // A const array used where an array is expected keeps its node and only has its type
            // changed to an array of the same element type.
            case NubArrayType when expression.Type is NubConstArrayType constArrayType:
                return expression with { Type = new NubArrayType(constArrayType.ElementType) };
            case NubSliceType when expression.Type is NubConstArrayType arrayType:
                // Example: with a []i32 hint, a [3]i32 value is wrapped in a ConstArrayToSliceNode
                // typed []i32.
                return new ConstArrayToSliceNode(expression.Tokens, new NubSliceType(arrayType.ElementType), expression);
            // Only widening is done, so an i32 value with an i64 hint becomes ConvertIntNode(32,
            // 64). An i64 value with an i32 hint is returned unchanged and then fails the caller's
            // type comparison.
            case NubIntType targetInt when expression.Type is NubIntType sourceInt && targetInt.Width > sourceInt.Width:
                return new ConvertIntNode(expression.Tokens, expression, sourceInt.Width, targetInt.Width, sourceInt.Signed, targetInt.Signed);
            case NubFloatType targetFloat when expression.Type is NubFloatType sourceFloat && targetFloat.Width > sourceFloat.Width:
                return new ConvertFloatNode(expression.Tokens, expression, sourceFloat.Width, targetFloat.Width);
            // A cstring value with a string hint is wrapped in a conversion node. The reverse
            // direction is not converted here.
            case NubStringType when expression.Type is NubCStringType:
                return new ConvertCStringToStringNode(expression.Tokens, expression);
        }

        return expression;
    }

    private FloatToIntBuiltinNode CheckFloatToInt(FloatToIntBuiltinSyntax expression, NubType? type)
    {
        // The value is checked without a hint and must come out as a float of any width.
        var value = CheckExpression(expression.Value);
        if (value.Type is not NubFloatType floatType)
            throw new TypeCheckerException(Diagnostic.Error("Source type of float to int conversion must be an float").At(expression.Value).Build());

        if (ResolveType(expression.Type) is not NubIntType intType)
            throw new TypeCheckerException(Diagnostic.Error("Target type of float to int conversion must be an integer").At(expression.Type).Build());

        // The node's type is the target int type, and both the source float type and the target
        // int type are kept for later stages.
        return new FloatToIntBuiltinNode(expression.Tokens, intType, value, floatType, intType);
    }

    private AddressOfNode CheckAddressOf(AddressOfSyntax expression, NubType? expectedType)
    {
        // For a pointer hint the target is checked with the pointee type, so a ^i32 hint checks
        // the target with i32. Any other hint becomes null.
        var target = CheckExpression(expression.Target, (expectedType as NubPointerType)?.BaseType);
        if (target is not LValueExpressionNode lValue)
        {
            throw new TypeCheckerException(Diagnostic
                .Error("Cannot take address of an rvalue")
                .At(expression)
                .Build());
        }

        // The pointer type is built from the target's checked type, not from the hint.
        var pointerType = new NubPointerType(target.Type);

        return new AddressOfNode(expression.Tokens, pointerType, lValue);
    }

    private ExpressionNode CheckArrayIndexAccess(ArrayIndexAccessSyntax expression, NubType? expectedType)
    {
        // The index is checked without a hint and before the target, and an int of any width or
        // sign is accepted.
        var indexer = CheckExpression(expression.Index);
        if (indexer.Type is not NubIntType)
        {
            throw new TypeCheckerException(Diagnostic
                .Error("Array indexer must be of type int")
                .At(expression.Index)
                .Build());
        }

        var target = CheckExpression(expression.Target);
        // Each indexable type gets its own node kind with the element type as the result type.
        // Pointers and strings are rejected.
        return target.Type switch
        {
            NubArrayType arrayType => new ArrayIndexAccessNode(expression.Tokens, arrayType.ElementType, target,
                indexer),
            NubConstArrayType constArrayType => new ConstArrayIndexAccessNode(expression.Tokens,
                constArrayType.ElementType, target, indexer),
            NubSliceType sliceType => new SliceIndexAccessNode(expression.Tokens, sliceType.ElementType, target,
                indexer),
            _ => throw new TypeCheckerException(Diagnostic
                .Error($"Cannot use array indexer on type {target.Type}")
                .At(expression)
                .Build())
        };
    }

    private ExpressionNode CheckArrayInitializer(ArrayInitializerSyntax expression, NubType? expectedType)
    {
        // The element type is taken from an array, const-array or slice hint.
        var type = expectedType switch
        {
            NubArrayType array => array.ElementType,
            NubConstArrayType constArray => constArray.ElementType,
            NubSliceType slice => slice.ElementType,
            _ => null
        };

        // Without such a hint, the first value gives the element type. That first value is checked
        // here without a hint and again in the loop below with the inferred type.
        if (type is null && expression.Values.FirstOrDefault() is { } firstValue)
        {
            type = CheckExpression(firstValue).Type;
        }

        if (type is null)
        {
            // Only an empty initializer without a usable hint reaches this error.
            throw new TypeCheckerException(Diagnostic
                .Error("Unable to infer type of array initializer")
                .At(expression)
                .WithHelp("Provide a type for a variable assignment")
                .Build());
        }

        var values = new List<ExpressionNode>();
        foreach (var value in expression.Values)
        {
            // Each value is checked with the element type as its hint, so integer literals take
            // the element's width.
            var checkedValue = CheckExpression(value, type);
            if (checkedValue.Type != type)
            {
                throw new TypeCheckerException(Diagnostic
                    .Error("Value in array initializer is not the same as the array type")
                    .At(value)
                    .Build());
            }

            values.Add(checkedValue);
        }

        // The result is a plain array only for an array hint. A const-array hint is reused as
        // given. Otherwise the initializer becomes a const array sized by the value count, e.g.
        // [1, 2, 3] without a hint is [3]i64.
        return expectedType switch
        {
            NubArrayType _ => new ArrayInitializerNode(expression.Tokens, new NubArrayType(type), values),
            NubConstArrayType constArrayType => new ConstArrayInitializerNode(expression.Tokens, constArrayType,
                values),
            _ => new ConstArrayInitializerNode(expression.Tokens,
                new NubConstArrayType(type, expression.Values.Count), values)
        };
    }

    private BinaryExpressionNode CheckBinaryExpression(BinaryExpressionSyntax expression, NubType? expectedType)
    {
        // Maps the syntax operator to the node operator. An operator without a mapping throws
        // before any operand is checked.
        var op = expression.Operator switch
        {
            BinaryOperatorSyntax.Equal => BinaryOperator.Equal,
            BinaryOperatorSyntax.NotEqual => BinaryOperator.NotEqual,
            BinaryOperatorSyntax.GreaterThan => BinaryOperator.GreaterThan,
            BinaryOperatorSyntax.GreaterThanOrEqual => BinaryOperator.GreaterThanOrEqual,
            BinaryOperatorSyntax.LessThan => BinaryOperator.LessThan,
            BinaryOperatorSyntax.LessThanOrEqual => BinaryOperator.LessThanOrEqual,
            BinaryOperatorSyntax.LogicalAnd => BinaryOperator.LogicalAnd,
            BinaryOperatorSyntax.LogicalOr => BinaryOperator.LogicalOr,
            BinaryOperatorSyntax.Plus => BinaryOperator.Plus,
            BinaryOperatorSyntax.Minus => BinaryOperator.Minus,
            BinaryOperatorSyntax.Multiply => BinaryOperator.Multiply,
            BinaryOperatorSyntax.Divide => BinaryOperator.Divide,
            BinaryOperatorSyntax.Modulo => BinaryOperator.Modulo,
            BinaryOperatorSyntax.LeftShift => BinaryOperator.LeftShift,
            BinaryOperatorSyntax.RightShift => BinaryOperator.RightShift,
            BinaryOperatorSyntax.BitwiseAnd => BinaryOperator.BitwiseAnd,
            BinaryOperatorSyntax.BitwiseXor => BinaryOperator.BitwiseXor,
            BinaryOperatorSyntax.BitwiseOr => BinaryOperator.BitwiseOr,
            _ => throw new ArgumentOutOfRangeException()
        };

        // Comparison and logical operators check the left operand without a hint and always yield
        // bool. Arithmetic and bitwise operators pass the caller's hint to the left operand and
        // yield the left operand's type.
        switch (expression.Operator)
        {
            case BinaryOperatorSyntax.Equal or BinaryOperatorSyntax.NotEqual:
                {
                    var left = CheckExpression(expression.Left);
                    // Only the left operand's kind is validated. The right operand is checked with
                    // the left's type as a hint and must then have that type.
                    if (left.Type is not (NubIntType or NubFloatType or NubBoolType))
                    {
                        throw new TypeCheckerException(Diagnostic
                            .Error("Equal and not equal operators must must be used with int, float or bool types")
                            .At(expression.Left)
                            .Build());
                    }
                    // Example: in 1 == x with x an i32, the literal 1 is an i64. x is then checked
                    // with an i64 hint, widened by ConvertIntNode, and passes.
                    var right = CheckRightOperand(expression.Right, left.Type);

                    return new BinaryExpressionNode(expression.Tokens, new NubBoolType(), left,
                        op, right);
                }
            case BinaryOperatorSyntax.GreaterThan or BinaryOperatorSyntax.GreaterThanOrEqual
                or BinaryOperatorSyntax.LessThan or BinaryOperatorSyntax.LessThanOrEqual:
                {
                    var left = CheckExpression(expression.Left);
                    // Bool is not accepted for ordering comparisons, unlike equality.
                    if (left.Type is not (NubIntType or NubFloatType))
                    {
                        throw new TypeCheckerException(Diagnostic
                            .Error("Greater than and less than operators must must be used with int or float types")
                            .At(expression.Left)
                            .Build());
                    }
                    var right = CheckRightOperand(expression.Right, left.Type);

                    return new BinaryExpressionNode(expression.Tokens, new NubBoolType(), left,
                        op, right);
                }
            case BinaryOperatorSyntax.LogicalAnd or BinaryOperatorSyntax.LogicalOr:
                {
                    // Both sides must be bool; the right side is held to the left's type by
                    // CheckRightOperand.
                    var left = CheckExpression(expression.Left);
                    if (left.Type is not NubBoolType)
                    {
                        throw new TypeCheckerException(Diagnostic
                            .Error("Logical and/or must must be used with bool types")
                            .At(expression.Left)
                            .Build());
                    }
                    var right = CheckRightOperand(expression.Right, left.Type);

                    return new BinaryExpressionNode(expression.Tokens, new NubBoolType(), left,
                        op, right);
                }
            case BinaryOperatorSyntax.Plus:
                {
                    // The hint reaches the left operand, so with an i64 hint an i32 variable on
                    // the left is widened to i64, and the right operand is then checked against
                    // i64.
                    var left = CheckExpression(expression.Left, expectedType);
                    // Plus is the only binary operator that also accepts string and cstring
                    // operands.
                    if (left.Type is not (NubIntType or NubFloatType or NubStringType or NubCStringType))
                    {
                        throw new TypeCheckerException(Diagnostic
                            .Error("The plus operator must be used with int, float, cstring or string types")
                            .At(expression.Left)
                            .Build());
                    }
                    var right = CheckRightOperand(expression.Right, left.Type);

                    // The result type is the left operand's type after any widening. An i32 plus
                    // i32 with an i64 hint is therefore typed i64.
                    return new BinaryExpressionNode(expression.Tokens, left.Type, left, op, right);
                }
            case BinaryOperatorSyntax.Minus:
            case BinaryOperatorSyntax.Multiply:
            case BinaryOperatorSyntax.Divide:
            case BinaryOperatorSyntax.Modulo:
                {
                    // Ints of either sign and floats are accepted; modulo follows the same rule as
                    // the other operators here.
                    var left = CheckExpression(expression.Left, expectedType);
                    if (left.Type is not (NubIntType or NubFloatType))
                    {
                        throw new TypeCheckerException(Diagnostic
                            .Error("Math operators must be used with int or float types")
                            .At(expression.Left)
                            .Build());
                    }
                    var right = CheckRightOperand(expression.Right, left.Type);

                    return new BinaryExpressionNode(expression.Tokens, left.Type, left, op, right);
                }
            case BinaryOperatorSyntax.LeftShift:
            case BinaryOperatorSyntax.RightShift:
            case BinaryOperatorSyntax.BitwiseAnd:
            case BinaryOperatorSyntax.BitwiseXor:
            case BinaryOperatorSyntax.BitwiseOr:
                {
                    var left = CheckExpression(expression.Left, expectedType);
                    // Shifts follow the same rule as the other bitwise operators, so the shift
                    // count must have exactly the left operand's int type once its hint is
                    // applied.
                    if (left.Type is not NubIntType)
                    {
                        throw new TypeCheckerException(Diagnostic
                            .Error("Bitwise operators must be used with int types")
                            .At(expression.Left)
                            .Build());
                    }
                    var right = CheckRightOperand(expression.Right, left.Type);

                    return new BinaryExpressionNode(expression.Tokens, left.Type, left, op, right);
                }
        }

        throw new ArgumentOutOfRangeException();
    }

    /// <summary>
    /// The right operand takes the left operand's type as its hint and must then have exactly that
    /// type.
    /// </summary>
    private ExpressionNode CheckRightOperand(ExpressionSyntax right, NubType leftType) =>
        CheckValue(right, leftType, type => $"Right operand of type {type} does not match left operand of type {leftType}");

    private UnaryExpressionNode CheckUnaryExpression(UnaryExpressionSyntax expression, NubType? expectedType)
    {
        switch (expression.Operator)
        {
            case UnaryOperatorSyntax.Negate:
                {
                    // The hint reaches the operand, so -5 with an i8 hint checks 5 as an
                    // I8LiteralNode. With a u8 hint the operand is unsigned and the check below
                    // rejects it.
                    var operand = CheckExpression(expression.Operand, expectedType);
                    // The property pattern accepts only an int whose Signed is true, while floats
                    // of any width pass.
                    if (operand.Type is not (NubFloatType or NubIntType { Signed: true }))
                    {
                        throw new TypeCheckerException(Diagnostic
                            .Error("Negation operator must be used with signed integer or float types")
                            .At(expression)
                            .Build());
                    }

                    // Negation and inversion keep the operand's type as the result type.
                    return new UnaryExpressionNode(expression.Tokens, operand.Type, UnaryOperator.Negate, operand);
                }
            case UnaryOperatorSyntax.Invert:
                {
                    var operand = CheckExpression(expression.Operand, expectedType);
                    if (operand.Type is not (NubBoolType))
                    {
                        throw new TypeCheckerException(Diagnostic
                            .Error("Invert operator must be used with booleans")
                            .At(expression)
                            .Build());
                    }

                    return new UnaryExpressionNode(expression.Tokens, operand.Type, UnaryOperator.Invert, operand);
                }
        }

        throw new ArgumentOutOfRangeException();
    }

    private DereferenceNode CheckDereference(DereferenceSyntax expression, NubType? funcExpectedType)
    {
        // The target is checked without a hint, and the result is typed with the pointer's base
        // type.
        var target = CheckExpression(expression.Target);
        if (target.Type is not NubPointerType pointerType)
        {
            throw new TypeCheckerException(Diagnostic
                .Error($"Cannot dereference non-pointer type {target.Type}")
                .At(expression)
                .Build());
        }

        return new DereferenceNode(expression.Tokens, pointerType.BaseType, target);
    }

    private FuncCallNode CheckFuncCall(FuncCallSyntax expression, NubType? statementExpectedType)
    {
        // The callee is checked like any expression. A function name yields a FuncIdentifierNode
        // typed NubFuncType, and a variable of function type also passes.
        var target = CheckExpression(expression.Expression);
        if (target.Type is not NubFuncType funcType)
        {
            throw new TypeCheckerException(Diagnostic
                .Error($"Cannot call non-function type {target.Type}")
                .At(expression.Expression)
                .Build());
        }

        // The arity is compared before any argument is checked. LastOrDefault(expression) places
        // the error at the last argument, or at the call itself when it has no arguments.
        if (expression.Parameters.Count != funcType.Parameters.Count)
        {
            throw new TypeCheckerException(Diagnostic
                .Error($"Function {funcType} expects {funcType.Parameters.Count} parameters but got {expression.Parameters.Count}")
                .At(expression.Parameters.LastOrDefault(expression))
                .Build());
        }

        var parameters = new List<ExpressionNode>();
        for (var i = 0; i < expression.Parameters.Count; i++)
        {
            var parameter = expression.Parameters[i];
            var expectedParameterType = funcType.Parameters[i];

            // Each argument takes its parameter type as its hint, so literals take the parameter's
            // width and narrower values are widened before the comparison.
            var checkedParameter = CheckExpression(parameter, expectedParameterType);
            if (checkedParameter.Type != expectedParameterType)
            {
                // The argument number in the message is 1-based, so the first argument is reported
                // as parameter 1.
                throw new TypeCheckerException(Diagnostic
                    .Error(
                        $"Parameter {i + 1} does not match the type {expectedParameterType} for function {funcType}")
                    .At(parameter)
                    .Build());
            }

            parameters.Add(checkedParameter);
        }

        // The call is typed with the callee's return type.
        return new FuncCallNode(expression.Tokens, funcType.ReturnType, target, parameters);
    }

    private ExpressionNode CheckIdentifier(ExpressionSyntax expression, string? moduleName, string name)
    {
        // For a local identifier the module is the current scope's module. For a qualified one it
        // is the written module, which must be in the import set.
        if (!_importedModules.TryGetValue(moduleName, out var module))
        {
            var moduleNotFound = Diagnostic
                .Error($"Module {moduleName} not found")
                .WithHelp($"import \"{moduleName}\"")
                .At(expression)
                .Build();
            throw new TypeCheckerException(moduleNotFound);
        }

        // Functions are searched before enums, so a function and an enum with the same name in one
        // module resolve to the function.
        var function = module.Functions(IsCurrentModule(moduleName)).FirstOrDefault(x => x.Name == name);
        if (function is not null)
        {
            // The prototype's types resolve in a root scope of the defining module, so an
            // unqualified struct name in another module's prototype is looked up in that module.
            using (BeginRootScope(moduleName))
            {
                var type = new NubFuncType(
                    function.Prototype.Parameters.Select(x => ResolveType(x.Type)).ToList(),
                    ResolveType(function.Prototype.ReturnType));
                return new FuncIdentifierNode(expression.Tokens, type, moduleName, name, function.Prototype.ExternSymbol);
            }
        }

        var enumDef = module.Enums(IsCurrentModule(moduleName)).FirstOrDefault(x => x.Name == name);
        if (enumDef is not null)
        {
            // An enum name alone yields no value. CheckMemberAccess turns this intermediate node
            // and a following member name into a literal.
            return new EnumReferenceIntermediateNode(expression.Tokens, moduleName, name);
        }

        // Null means no function or enum of that name. Both callers turn it into an error with
        // their own message.
        return null;
    }

    private ExpressionNode CheckLocalIdentifier(LocalIdentifierSyntax expression, NubType? statementExpectedType)
    {
        // Variables are looked up first, so a local or parameter shadows a module function or enum
        // of the same name.
        var variable = Scope.LookupVariable(expression.Name);
        if (variable is not null)
        {
            return new VariableIdentifierNode(expression.Tokens, variable.Type, expression.Name);
        }

        // Unqualified names that are not variables are looked up among the current module's
        // functions and enums.
        var checkedIdentifier = CheckIdentifier(expression, Scope.Module, expression.Name);
        if (checkedIdentifier is null)
        {
            throw new TypeCheckerException(Diagnostic
                .Error("There is no identifier named " + expression.Name)
                .At(expression)
                .Build());
        }

        return checkedIdentifier;
    }

    private ExpressionNode CheckModuleIdentifier(ModuleIdentifierSyntax expression,
        NubType? statementExpectedType)
    {
        // Qualified names skip the variable lookup and go straight to the named module.
        var checkedIdentifier = CheckIdentifier(expression, expression.Module, expression.Name);
        if (checkedIdentifier is null)
        {
            throw new TypeCheckerException(Diagnostic
                .Error($"Module {expression.Module} does not export a member named " + expression.Name)
                .At(expression)
                .Build());
        }

        return checkedIdentifier;
    }

    private ExpressionNode CheckStringLiteral(StringLiteralSyntax expression, NubType? expectedType)
    {
        // Only a cstring hint produces a cstring literal; any other or no hint gives a string
        // literal, which a cstring hint would never see widened.
        if (expectedType is NubCStringType)
        {
            return new CStringLiteralNode(expression.Tokens, expression.Value);
        }
        
        return new StringLiteralNode(expression.Tokens, expression.Value);
    }

    private ExpressionNode CheckIntLiteral(IntLiteralSyntax expression, NubType? expectedType)
    {
        // An int hint picks the node kind by width and sign. The digits are parsed in the
        // literal's own base, e.g. text ff in base 16 with a u8 hint gives 255.
        if (expectedType is NubIntType intType)
        {
            // The Convert.ToXxx calls throw OverflowException or FormatException when the text
            // does not fit the target width, as 300 for an expected u8; CheckLiteral reports it.
            return intType.Width switch
            {
                8 => intType.Signed
                    ? new I8LiteralNode(expression.Tokens, Convert.ToSByte(expression.Value, expression.Base))
                    : new U8LiteralNode(expression.Tokens, Convert.ToByte(expression.Value, expression.Base)),
                16 => intType.Signed
                    ? new I16LiteralNode(expression.Tokens, Convert.ToInt16(expression.Value, expression.Base))
                    : new U16LiteralNode(expression.Tokens, Convert.ToUInt16(expression.Value, expression.Base)),
                32 => intType.Signed
                    ? new I32LiteralNode(expression.Tokens, Convert.ToInt32(expression.Value, expression.Base))
                    : new U32LiteralNode(expression.Tokens, Convert.ToUInt32(expression.Value, expression.Base)),
                64 => intType.Signed
                    ? new I64LiteralNode(expression.Tokens, Convert.ToInt64(expression.Value, expression.Base))
                    : new U64LiteralNode(expression.Tokens, Convert.ToUInt64(expression.Value, expression.Base)),
                _ => throw new ArgumentOutOfRangeException()
            };
        }
        
        // With a float hint an integer literal becomes a float literal of that width. This parse
        // takes no base argument.
        if (expectedType is NubFloatType floatType)
        {
            return floatType.Width switch
            {
                32 => new Float32LiteralNode(expression.Tokens, Convert.ToSingle(expression.Value)),
                64 => new Float64LiteralNode(expression.Tokens, Convert.ToDouble(expression.Value)),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        // Without an int or float hint an integer literal is an i64.
        return new I64LiteralNode(expression.Tokens, Convert.ToInt64(expression.Value, expression.Base));
    }

    /// <summary>
    /// A literal that does not fit its type is reported at the literal, like the other errors.
    /// </summary>
    private static ExpressionNode CheckLiteral(ExpressionSyntax literal, string text, NubType? expectedType, Func<ExpressionNode> check)
    {
        // Runs the literal check and turns OverflowException or FormatException from the Convert
        // calls into a TypeCheckerException.
        try
        {
            return check();
        }
        catch (Exception e) when (e is OverflowException or FormatException)
        {
            // The reported type is the hint when it is an int or float, otherwise the default the
            // literal would have had: i64 for integers, f64 for floats.
            var type = expectedType is NubIntType or NubFloatType ? expectedType.ToString() : literal is IntLiteralSyntax ? "i64" : "f64";
            throw new TypeCheckerException(Diagnostic.Error($"Literal {text} does not fit type {type}").At(literal).Build());
        }
    }

    private ExpressionNode CheckFloatLiteral(FloatLiteralSyntax expression, NubType? expectedType)
    {
        // Only a float hint picks the width; any other hint, including an int one, leaves the
        // literal an f64.
        if (expectedType is NubFloatType floatType)
        {
            return floatType.Width switch
            {
                32 => new Float32LiteralNode(expression.Tokens, Convert.ToSingle(expression.Value)),
                64 => new Float64LiteralNode(expression.Tokens, Convert.ToDouble(expression.Value)),
                _ => throw new ArgumentOutOfRangeException()
            };
        }
        return new Float64LiteralNode(expression.Tokens, Convert.ToDouble(expression.Value));
    }

    private BoolLiteralNode CheckBoolLiteral(BoolLiteralSyntax expression, NubType? statementExpectedType)
    {
        return new BoolLiteralNode(expression.Tokens, new NubBoolType(), expression.Value);
    }

    private ExpressionNode CheckMemberAccess(MemberAccessSyntax expression, NubType? statementExpectedType)
    {
        // The target is checked first; an enum name comes back as an EnumReferenceIntermediateNode
        // rather than a typed value.
        var target = CheckExpression(expression.Target);

        if (target is EnumReferenceIntermediateNode { Module: var enumModuleName, Name: var enumName })
        {
            // First cannot miss here, because CheckIdentifier found this enum in the same module
            // under the same visibility rule a moment earlier.
            var enumDefinition =
                _importedModules[enumModuleName].Enums(IsCurrentModule(enumModuleName)).First(x => x.Name == enumName);
            var field = enumDefinition.Fields.FirstOrDefault(x => x.Name == expression.Member);
            if (field is null)
            {
                // The error is placed at the enum's definition, not at the member access.
                throw new TypeCheckerException(Diagnostic
                    .Error($"Enum {enumModuleName}::{enumName} does not have a field named {expression.Member}")
                    .At(enumDefinition)
                    .Build());
            }

            // The enum's declared type must resolve to an int; without a declared type it is u64.
            if ((enumDefinition.Type is not null ? ResolveType(enumDefinition.Type) : new NubIntType(false, 64)) is not NubIntType intType)
            {
                throw new TypeCheckerException(Diagnostic
                    .Error("Enum type must be an int type")
                    .At(enumDefinition.Type)
                    .Build());
            }

            // The member becomes a literal of the enum's int type. Each enum access is therefore a
            // constant, cast to the width and sign, e.g. a u8 enum member gives a U8LiteralNode.
            return intType.Width switch
            {
                8 => intType.Signed
                    ? new I8LiteralNode(expression.Tokens, (sbyte)field.Value)
                    : new U8LiteralNode(expression.Tokens, (byte)field.Value),
                16 => intType.Signed
                    ? new I16LiteralNode(expression.Tokens, (short)field.Value)
                    : new U16LiteralNode(expression.Tokens, (ushort)field.Value),
                32 => intType.Signed
                    ? new I32LiteralNode(expression.Tokens, (int)field.Value)
                    : new U32LiteralNode(expression.Tokens, (uint)field.Value),
                64 => intType.Signed
                    ? new I64LiteralNode(expression.Tokens, field.Value)
                    : new U64LiteralNode(expression.Tokens, (ulong)field.Value),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        // Member access on a struct value yields a field access node typed with the field's type.
        // The target node is kept as is.
        if (target.Type is NubStructType structType)
        {
            // Get struct and check field exists
            var structField = structType.Fields.FirstOrDefault(x => x.Name == expression.Member);
            if (structField is null)
            {
                throw new TypeCheckerException(Diagnostic
                    .Error($"Struct {target.Type} does not have a field with the name {expression.Member}")
                    .At(expression)
                    .Build());
            }

            return new StructFieldAccessNode(expression.Tokens, structField.Type, target, expression.Member);
        }

        throw new TypeCheckerException(Diagnostic
            .Error($"Cannot access struct member {expression.Member} on type {target.Type}")
            .At(expression)
            .Build());
    }

    private StructInitializerNode CheckStructInitializer(StructInitializerSyntax expression, NubType? expectedType)
    {
        // We get type in one of 2 ways, could be denoted from name eg: (type_name { ... })
        NubStructType? structType = null;
        // A written type name takes precedence over the hint.
        if (expression.StructType is not null)
        {
            // ResolveCustomType returns the underlying integer type for an enum name.
            if (ResolveType(expression.StructType) is not NubStructType explicitlyDenotedType)
            {
                // The error covers any non-struct resolution of the written type, including an
                // enum name that resolves to its int type.
                throw new TypeCheckerException(Diagnostic
                    .Error("The type of a struct initializer must be a struct")
                    .At(expression)
                    .Build());
            }

            structType = explicitlyDenotedType;
        }
        // Or it could also be derived from expected type eg: (name: type_name = { ... })
        else if (expectedType is NubStructType implicitlyDenotedType)
        {
            // Without a written name, the hint supplies the struct, as for the value of a typed
            // variable or field.
            structType = implicitlyDenotedType;
        }

        if (structType is null)
        {
            throw new TypeCheckerException(Diagnostic.Error("Cannot get implicit type of struct")
                .WithHelp("Specify struct type with struct {type_name} syntax")
                .At(expression)
                .Build());
        }

        // An unknown field is reported and skipped, so the rest of the initializer is still
        // checked.
        Dictionary<string, ExpressionNode> initializers = new();
        // Given fields are checked first, each with its field type as the hint through
        // CheckFieldValue.
        foreach (var initializer in expression.Initializers)
        {
            var fieldType = structType.Fields.FirstOrDefault(x => x.Name == initializer.Key);
            if (fieldType is null)
            {
                Diagnostics.Add(Diagnostic
                    .Error("Struct " + structType.Name + " does not have a field named " + initializer.Key)
                    .At(initializer.Value)
                    .Build());
                continue;
            }

            initializers.Add(initializer.Key, CheckFieldValue(initializer.Value, fieldType));
        }

        // A field with a default that is not given gets its default, checked in the struct's module.
        var structSyntax = _importedModules[structType.Module].Structs(true).First(x => x.Name == structType.Name);
        // Defaults fill only fields that have one and were not given. Example: for a struct with
        // x: i32 and y: i32 = 0, an initializer giving only x checks the default 0 for y as an
        // I32LiteralNode.
        foreach (var field in structType.Fields.Where(x => x.HasDefaultValue && !initializers.ContainsKey(x.Name)))
        {
            var defaultValue = structSyntax.Fields.First(x => x.Name == field.Name).Value!;
            // The default is checked in a root scope of the struct's module, so names in it
            // resolve there, not in the caller's function.
            using (BeginRootScope(structType.Module))
            {
                initializers.Add(field.Name, CheckFieldValue(defaultValue, field));
            }
        }

        // A field with neither a default nor an initializer leads to a warning rather than an
        // error, and the node is still built without it.
        var uninitializedFields = structType.Fields.Where(x => !x.HasDefaultValue && !initializers.ContainsKey(x.Name))
            .Select(x => x.Name).ToArray();

        if (uninitializedFields.Length > 0)
        {
            Diagnostics.Add(Diagnostic
                .Warning("Fields " + string.Join(", ", uninitializedFields) + " are not initialized")
                .At(expression)
                .Build());
        }

        return new StructInitializerNode(expression.Tokens, structType, initializers);
    }

    /// <summary>
    /// Reuses CheckValue with a message naming the field and its type.
    /// </summary>
    private ExpressionNode CheckFieldValue(ExpressionSyntax value, NubStructFieldType field) =>
        CheckValue(value, field.Type, type => $"Cannot assign {type} to field {field.Name} of type {field.Type}");

    /// <summary>
    /// Checks the value with the type as a hint, then requires that type; the message is given the
    /// value's type.
    /// </summary>
    private ExpressionNode CheckValue(ExpressionSyntax value, NubType type, Func<NubType, string> mismatch)
    {
        // The hint lets CheckExpression pick literal widths and insert widening before the
        // comparison.
        var checkedValue = CheckExpression(value, type);
        if (checkedValue.Type != type)
        {
            // The mismatch function receives the value's checked type, so each caller words its
            // own message around it.
            throw new TypeCheckerException(Diagnostic.Error(mismatch(checkedValue.Type)).At(value).Build());
        }

        return checkedValue;
    }

    private BlockNode CheckBlock(BlockSyntax node)
    {
        // Each block pushes a subscope, so variables declared inside are dropped when the block
        // ends.
        using (BeginScope())
        {
            var statements = new List<StatementNode>();
            foreach (var statement in node.Statements)
            {
                // A failing statement is reported and left out of the block, and the following
                // statements are still checked.
                try
                {
                    statements.Add(CheckStatement(statement));
                }
                catch (TypeCheckerException te)
                {
                    Diagnostics.Add(te.Diagnostic);
                }
            }

            return new BlockNode(node.Tokens, statements);
        }
    }

    private StatementNode CheckStatement(StatementSyntax statement)
    {
        // Break and continue become nodes without further checks. A defer checks its inner
        // statement and wraps the result.
        return statement switch
        {
            AssignmentSyntax s => CheckAssignment(s),
            BlockSyntax s => CheckBlock(s),
            BreakSyntax => new BreakNode(statement.Tokens),
            ContinueSyntax => new ContinueNode(statement.Tokens),
            IfSyntax s => CheckIf(s),
            ReturnSyntax s => CheckReturn(s),
            StatementExpressionSyntax s => CheckStatementExpression(s),
            VariableDeclarationSyntax s => CheckVariableDeclaration(s),
            WhileSyntax s => CheckWhile(s),
            DeferSyntax s => new DeferNode(statement.Tokens, CheckStatement(s.Statement)),
            ForSyntax s => CheckFor(s),
            _ => throw new ArgumentOutOfRangeException(nameof(statement))
        };
    }

    private NubType ResolveType(TypeSyntax type)
    {
        // Builds a fresh NubType for each syntax node, recursing through arrays, slices, pointers
        // and function types. Named types go through ResolveCustomType.
        return type switch
        {
            ArrayTypeSyntax arrayType => new NubArrayType(ResolveType(arrayType.BaseType)),
            BoolTypeSyntax => new NubBoolType(),
            CStringTypeSyntax => new NubCStringType(),
            IntTypeSyntax intType => new NubIntType(intType.Signed, intType.Width),
            FloatTypeSyntax floatType => new NubFloatType(floatType.Width),
            FuncTypeSyntax funcType => new NubFuncType(funcType.Parameters.Select(ResolveType).ToList(), ResolveType(funcType.ReturnType)),
            SliceTypeSyntax sliceType => new NubSliceType(ResolveType(sliceType.BaseType)),
            ConstArrayTypeSyntax constArrayType => new NubConstArrayType(ResolveType(constArrayType.BaseType), constArrayType.Size),
            PointerTypeSyntax pointerType => new NubPointerType(ResolveType(pointerType.BaseType)),
            StringTypeSyntax => new NubStringType(),
            CustomTypeSyntax customType => ResolveCustomType(customType),
            VoidTypeSyntax => new NubVoidType(),
            _ => throw new NotSupportedException($"Unknown type syntax: {type}")
        };
    }

    private NubType ResolveCustomType(CustomTypeSyntax customType)
    {
        // An unqualified name belongs to the current scope's module, which is why callers push a
        // root scope of the right module before resolving.
        var moduleName = customType.Module ?? Scope.Module;
        if (!_importedModules.TryGetValue(moduleName, out var module))
        {
            throw new TypeCheckerException(Diagnostic
                .Error("Module " + moduleName + " not found")
                .WithHelp("import \"" + moduleName + "\"")
                .At(customType)
                .Build());
        }

        // Enums are matched before structs. An enum name used as a type resolves to its declared
        // int type, or to u64 when none is declared, so no enum type of its own exists.
        var enumDef = module.Enums(IsCurrentModule(customType.Module)).FirstOrDefault(x => x.Name == customType.Name);
        if (enumDef is not null)
        {
            return enumDef.Type is not null ? ResolveType(enumDef.Type) : new NubIntType(false, 64);
        }

        var structDef = module.Structs(IsCurrentModule(customType.Module)).FirstOrDefault(x => x.Name == customType.Name);
        if (structDef is null)
        {
            throw new TypeCheckerException(Diagnostic
                .Error("Type " + customType.Name + " not found in module " + moduleName)
                .At(customType)
                .Build());
        }

        // Only struct results are cached, keyed by the resolved module name, so a qualified and an
        // unqualified reference to the same struct share an entry.
        var key = (moduleName, customType.Name);
        if (_typeCache.TryGetValue(key, out var cachedType))
        {
            return cachedType;
        }

        // If the key is already being resolved, an empty struct type is cached and returned in its
        // place.
        if (!_resolvingTypes.Add(key))
        {
            var placeholder = new NubStructType(moduleName, customType.Name, new List<NubStructFieldType>());
            _typeCache[key] = placeholder;
            return placeholder;
        }

        try
        {
            // The struct is cached with an empty field list before its fields are resolved.
            // Example: for struct Node with next: ^Node, resolving next finds this same instance
            // in the cache, and its fields are filled in afterwards.
            var structType = new NubStructType(moduleName, structDef.Name, new List<NubStructFieldType>());
            _typeCache[key] = structType;

            // The fields resolve in a root scope of the struct's own module, as a prototype's types
            // do in CheckIdentifier.
            using (BeginRootScope(moduleName))
            {
                var fields = structDef.Fields
                    .Select(x => new NubStructFieldType(x.Name, ResolveType(x.Type), x.Value is not null))
                    .ToList();
                // Fields are added to the cached instance itself, so every earlier holder of this
                // struct type sees them.
                structType.Fields.AddRange(fields);
            }

            return structType;
        }
        finally
        {
            // The key is removed even when a field type fails to resolve. The incomplete struct
            // type stays in _typeCache until the next Check call.
            _resolvingTypes.Remove(key);
        }
    }

    private bool IsCurrentModule(string? module)
    {
        // A missing module qualifier means the current module.
        if (module is null)
        {
            return true;
        }

        // Otherwise the module counts as current only when it equals the module of the innermost
        // scope, which may be a root scope pushed for another module.
        return module == Scope.Module;
    }

    /// <summary>
    /// Returned by BeginScope and BeginRootScope for use in using statements. It pops whatever
    /// scope is on top, so disposals must follow the reverse order of pushes.
    /// </summary>
    private sealed class ScopeDisposer : IDisposable
    {
        private readonly TypeChecker _owner;
        private bool _disposed;

        public ScopeDisposer(TypeChecker owner)
        {
            _owner = owner;
        }

        public void Dispose()
        {
            // A second Dispose returns early, so one disposer never pops two scopes.
            if (_disposed)
            {
                return;
            }

            _owner._scopes.Pop();
            _disposed = true;
        }
    }
}
