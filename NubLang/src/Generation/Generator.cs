/*
 * Turns a checked compilation unit into C source text in one pass over a shared string builder.
 * Emit writes the prelude, typedefs and then bodies for the unit's structs, prototypes for its
 * imported functions, and then a definition for each function that has a body. Statements go
 * through EmitStatement, which writes lines at the current indent, while Expression only returns C
 * text for callers to place. Open blocks are kept on a stack of deferred statements, so leaving a
 * block, a loop or the function emits those defers first. Temporary names share one counter across
 * the unit, so they stay distinct between functions.
 */
using System.Globalization;
using System.Text;
using NubLang.Ast;

namespace NubLang.Generation;

/// <summary>
/// Emits one C translation unit for a checked file. Only stdint.h, stdbool.h and stddef.h are
/// included, so a program's own extern declarations of libc functions cannot clash with a header.
/// </summary>
public sealed class Generator(CompilationUnit unit)
{
    /// <summary>
    /// string and slice are a 64-bit length followed by a data pointer, and string literals and
    /// const array to slice conversions fill them by position, so that field order must stay.
    /// Memory calls use the __builtin_ forms because the libc headers that declare them are not
    /// included. nub_cstring_concat copies b together with its terminator, so its result is
    /// null-terminated.
    /// </summary>
    private const string Prelude = """
        #include <stdint.h>
        #include <stdbool.h>
        #include <stddef.h>

        typedef struct { uint64_t length; char* data; } string;
        typedef struct { uint64_t length; void* data; } slice;

        static inline string nub_string_concat(string a, string b)
        {
            char* data = __builtin_malloc(a.length + b.length);
            __builtin_memcpy(data, a.data, a.length);
            __builtin_memcpy(data + a.length, b.data, b.length);
            return (string){ a.length + b.length, data };
        }

        static inline char* nub_cstring_concat(char* a, char* b)
        {
            size_t a_length = __builtin_strlen(a);
            size_t b_length = __builtin_strlen(b);
            char* data = __builtin_malloc(a_length + b_length + 1);
            __builtin_memcpy(data, a, a_length);
            __builtin_memcpy(data + a_length, b, b_length + 1);
            return data;
        }

        static inline string nub_cstring_to_string(char* s)
        {
            return (string){ __builtin_strlen(s), s };
        }

        """;

    private readonly CompilationUnit _unit = unit;
    /// <summary>
    /// Emit clears it before writing, so a later call does not append to an earlier result.
    /// </summary>
    private readonly StringBuilder _code = new();
    private int _indent;
    private int _tempCount;
    /// <summary>
    /// Set before each function body; EmitReturn reads it to choose between evaluating a value for
    /// its effects and storing it in a typed temporary.
    /// </summary>
    private NubType _returnType = new NubVoidType();

    /// <summary>
    /// One entry per open block: the statements deferred so far, and whether the block is a loop's
    /// body, where break and continue stop running defers.
    /// </summary>
    private List<(List<StatementNode> Defers, bool LoopBody)> _blocks = [];

    public string Emit()
    {
        _code.Clear();
        _code.Append(Prelude);

        // Distinct goes by the type's equality, so a struct listed more than once is declared and
        // defined once.
        var structs = _unit.ImportedStructs.Distinct().ToList();
        Line();
        // All typedefs come before any struct body, so a field can name any struct through a
        // pointer whatever order the definitions end up in.
        foreach (var structType in structs)
        {
            Line($"typedef struct {CType.Create(structType)} {CType.Create(structType)};");
        }

        // Shared across the calls below, so each struct body is written once, by whichever call
        // reaches it first.
        var emitted = new HashSet<NubStructType>();
        foreach (var structType in structs)
        {
            EmitStruct(structType, structs, emitted);
        }

        Line();
        foreach (var prototype in _unit.ImportedFunctions)
        {
            Line(Signature(prototype) + ";");
        }

        // A function without a body gets no C definition here.
        foreach (var function in _unit.Functions.Where(f => f.Body is not null))
        {
            Line();
            Line(Signature(function.Prototype));
            // Both are reset before EmitBlock: returns inside the body read the return type, and
            // the body must start with no open blocks.
            _returnType = function.Prototype.ReturnType;
            _blocks = [];
            // The function body is not a loop body, so a break or continue with no enclosing loop
            // runs no defers.
            EmitBlock(function.Body!, false);
        }

        return _code.ToString();
    }

    /// <summary>
    /// A struct that holds another by value, directly or in a const array, is emitted after it.
    /// </summary>
    private void EmitStruct(NubStructType structType, List<NubStructType> structs, HashSet<NubStructType> emitted)
    {
        // Add returns false for a struct already written or still being written, which also stops
        // the recursion on a cycle.
        if (!emitted.Add(structType))
        {
            return;
        }

        foreach (var field in structType.Fields)
        {
            var fieldType = field.Type;
            // Nested const arrays are unwrapped, so a field typed [2][3]S still places S's body
            // first.
            while (fieldType is NubConstArrayType constArray)
            {
                fieldType = constArray.ElementType;
            }

            // Only structs in this unit's list are ordered; pointer fields are left alone, since a
            // pointer needs only the typedef.
            if (fieldType is NubStructType held && structs.FirstOrDefault(s => s.Equals(held)) is { } definition)
            {
                EmitStruct(definition, structs, emitted);
            }
        }

        // The struct's C name serves as both the tag and the typedef name declared earlier.
        Line($"struct {CType.Create(structType)}");
        Line("{");
        foreach (var field in structType.Fields)
        {
            Line($"    {CType.Create(field.Type, field.Name, false)};");
        }

        Line("};");
    }

    /// <summary>
    /// An extern symbol is used as written; otherwise the module prefixes the name, e.g. module
    /// math and name add give math_add.
    /// </summary>
    private static string FunctionName(string module, string name, string? externSymbol) => externSymbol ?? module + "_" + name;

    private static string Signature(FuncPrototypeNode prototype)
    {
        // An empty list is written as void, because empty parentheses in a C declaration do not
        // declare a function that takes no arguments.
        var parameters = prototype.Parameters.Count == 0
            ? "void"
            : string.Join(", ", prototype.Parameters.Select(p => CType.Create(p.Type, p.Name)));
        // The name and parameters go where a variable's name would, which also gives C's form for a
        // function that returns a function pointer.
        var declarator = $"{FunctionName(prototype.Module, prototype.Name, prototype.ExternSymbol)}({parameters})";
        return CType.Create(prototype.ReturnType, declarator);
    }

    private void Line(string text = "")
    {
        // Empty lines get no indentation, so blank lines carry no trailing spaces.
        _code.Append(' ', text.Length == 0 ? 0 : _indent * 4).Append(text).Append('\n');
    }

    /// <summary>
    /// Each call bumps the shared counter, e.g. a first Temp("result") gives nub_result_1 and a
    /// later Temp("target") gives nub_target_2.
    /// </summary>
    private string Temp(string purpose) => $"nub_{purpose}_{++_tempCount}";

    private void EmitBlock(BlockNode block, bool loopBody, Action? prologue = null)
    {
        Line("{");
        _indent++;
        _blocks.Add(([], loopBody));
        // The prologue lets EmitFor declare the loop element at the top of the body's braces,
        // before the body's own statements.
        prologue?.Invoke();
        foreach (var statement in block.Statements)
        {
            EmitStatement(statement);
        }

        // A block whose last statement is terminal gets no closing defers, since code placed after
        // that statement would never run.
        if (block.Statements.LastOrDefault() is not TerminalStatementNode)
        {
            EmitDefers(_blocks.Count - 1);
        }

        // The entry is popped only after the closing defers are emitted, so they still see this
        // block.
        _blocks.RemoveAt(_blocks.Count - 1);
        _indent--;
        Line("}");
    }

    /// <summary>
    /// Runs the defers of the open blocks from the innermost down to the block at
    /// <paramref name="lowest"/>, each block's in reverse order. A deferred statement is emitted as
    /// if only the defers before it were registered, so one that itself leaves cannot repeat.
    /// </summary>
    private void EmitDefers(int lowest)
    {
        // The full stack is kept and restored at the end, because _blocks is swapped for a trimmed
        // copy while each deferred statement is emitted. With defers A then B in the innermost
        // block, B is emitted while that block holds only A, and A while it holds none, so a
        // return inside B runs A once and then returns.
        var blocks = _blocks;
        for (var i = blocks.Count - 1; i >= lowest; i--)
        {
            for (var j = blocks[i].Defers.Count - 1; j >= 0; j--)
            {
                // Blocks above i are dropped, blocks below i keep all their defers, and block i
                // keeps only the defers registered before j.
                _blocks = [.. blocks.Take(i), (blocks[i].Defers.Take(j).ToList(), blocks[i].LoopBody)];
                EmitStatement(blocks[i].Defers[j]);
            }
        }

        _blocks = blocks;
    }

    private void EmitStatement(StatementNode statement)
    {
        switch (statement)
        {
            case AssignmentNode assignment:
                EmitCopy(assignment.Target.Type, Expression(assignment.Target), Expression(assignment.Value));
                break;
            case BlockNode block:
                EmitBlock(block, false);
                break;
            case BreakNode or ContinueNode:
                // With a loop on the stack, defers run from the innermost block down to that
                // loop's body; with none, lowest equals the stack's count and no defer runs.
                EmitDefers(_blocks.FindLastIndex(b => b.LoopBody) is var loop and >= 0 ? loop : _blocks.Count);
                Line(statement is BreakNode ? "break;" : "continue;");
                break;
            case DeferNode defer:
                // A defer writes nothing where it stands; its statement is stored on the innermost
                // block and emitted only when control leaves that block.
                _blocks[^1].Defers.Add(defer.Statement);
                break;
            case ForConstArrayNode forConstArray:
                // A const array is a C array, so the target temporary is a pointer to its element
                // type set by array decay, and the bound is the fixed size from the type.
                var constArrayType = (NubConstArrayType)forConstArray.Target.Type;
                EmitFor(forConstArray.ElementName, forConstArray.IndexName, forConstArray.Target, forConstArray.Body,
                    new NubPointerType(constArrayType.ElementType), constArrayType.ElementType, constArrayType.Size.ToString(),
                    target => target);
                break;
            case ForSliceNode forSlice:
                // A slice keeps its own type for the temporary; the bound is its length field and
                // its untyped data pointer is cast for indexing.
                var elementType = ((NubSliceType)forSlice.Target.Type).ElementType;
                EmitFor(forSlice.ElementName, forSlice.IndexName, forSlice.Target, forSlice.Body,
                    forSlice.Target.Type, elementType, null, target => SliceData(target, elementType));
                break;
            case IfNode ifNode:
                EmitIf(ifNode, "if");
                break;
            case ReturnNode returnNode:
                EmitReturn(returnNode);
                break;
            case StatementFuncCallNode call:
                Line(Expression(call.FuncCall) + ";");
                break;
            case VariableDeclarationNode declaration:
                EmitDeclaration(declaration.Type, declaration.Name, declaration.Assignment);
                break;
            case WhileNode whileNode:
                Line($"while ({Expression(whileNode.Condition)})");
                EmitBlock(whileNode.Body, true);
                break;
        }
    }

    private void EmitIf(IfNode ifNode, string keyword)
    {
        Line($"{keyword} ({Expression(ifNode.Condition)})");
        EmitBlock(ifNode.Body, false);
        // Else is either another if, written as else if, or a plain block.
        ifNode.Else?.Match(
            elseIf => EmitIf(elseIf, "else if"),
            elseBlock =>
            {
                Line("else");
                EmitBlock(elseBlock, false);
            });
    }

    /// <summary>
    /// The value is computed before the defers run.
    /// </summary>
    private void EmitReturn(ReturnNode returnNode)
    {
        // With no pending defer in any open block, the value is returned directly without a
        // temporary.
        if (_blocks.All(b => b.Defers.Count == 0))
        {
            Line(returnNode.Value is null ? "return;" : $"return {Expression(returnNode.Value)};");
            return;
        }

        string? result = null;
        // A void function has nowhere to put the value, so the expression is evaluated as a
        // statement before the defers run.
        if (returnNode.Value is not null && _returnType is NubVoidType)
        {
            Line(Expression(returnNode.Value) + ";");
        }
        else if (returnNode.Value is not null)
        {
            // The temporary takes the function's return type, so defers that change variables the
            // value reads cannot change what is returned.
            result = Temp("result");
            Line($"{CType.Create(_returnType, result)} = {Expression(returnNode.Value)};");
        }

        // Lowest 0 runs the defers of every open block, from the innermost outward.
        EmitDefers(0);
        Line(result is null ? "return;" : $"return {result};");
    }

    /// <summary>
    /// The target is evaluated once; the element is a copy; the index (u64) is declared only when
    /// the loop names one.
    /// </summary>
    private void EmitFor(string elementName, string? indexName, ExpressionNode target, BlockNode body, NubType targetType,
        NubType elementType, string? size, Func<string, string> data)
    {
        var targetName = Temp("target");
        // A named index is the loop's own variable; without one a temporary still drives the loop.
        var index = indexName ?? Temp("index");
        // The extra braces keep the target temporary local to this loop.
        Line("{");
        _indent++;
        // The condition and the element read the temporary, so the target expression is not
        // evaluated again on each iteration.
        Line($"{CType.Create(targetType, targetName)} = {Expression(target)};");
        // A const array is bounded by its fixed size; a slice reads length from the temporary at
        // each check.
        Line($"for (uint64_t {index} = 0; {index} < {size ?? targetName + ".length"}; {index}++)");
        // The body is marked as a loop body, so break and continue inside it run its defers before
        // leaving.
        EmitBlock(body, true, () => EmitDeclaration(elementType, elementName, null, $"{data(targetName)}[{index}]"));
        _indent--;
        Line("}");
    }

    /// <summary>
    /// A const array is a C array: one declared with an array literal gets a brace initializer,
    /// one given another value is copied into, and one without a value is zeroed like any other.
    /// </summary>
    private void EmitDeclaration(NubType type, string name, ExpressionNode? value, string? valueCode = null)
    {
        var declaration = CType.Create(type, name, false);
        // A C array can take a brace list only where it is declared, so an array literal becomes
        // the declaration's initializer.
        if (type is NubConstArrayType && value is ConstArrayInitializerNode initializer)
        {
            Line($"{declaration} = {Braces(initializer.Values)};");
            return;
        }

        // Code passed in, as EmitFor does for the element, wins over the value expression.
        valueCode ??= value is null ? null : Expression(value);
        if (valueCode is null)
        {
            // {0} zeroes scalars, structs and arrays alike.
            Line($"{declaration} = {{0}};");
        }
        else if (type is NubConstArrayType)
        {
            // A C array cannot be initialized from another array expression, so it is declared
            // first and then filled by a byte copy.
            Line($"{declaration};");
            EmitCopy(type, name, valueCode);
        }
        else
        {
            Line($"{declaration} = {valueCode};");
        }
    }

    private void EmitCopy(NubType type, string target, string value)
    {
        // Assignments and declarations both come through here, so a const array target is always
        // copied byte by byte.
        Line(type is NubConstArrayType ? MemoryCopy(type, target, value) + ";" : $"{target} = {value};");
    }

    /// <summary>
    /// A const array cannot be assigned in C, so its bytes are copied.
    /// </summary>
    private static string MemoryCopy(NubType type, string target, string value) => $"__builtin_memcpy({target}, {value}, sizeof({CType.Create(type, null, false)}))";

    /// <summary>
    /// Values are joined with commas inside braces, e.g. i32 literals 1 and 2 give { ((int32_t)1),
    /// ((int32_t)2) }.
    /// </summary>
    private string Braces(List<ExpressionNode> values) => $"{{ {string.Join(", ", values.Select(Expression))} }}";

    /// <summary>
    /// Slice data is a void pointer, so it is cast to a pointer to the element type before it can
    /// be indexed.
    /// </summary>
    private static string SliceData(string slice, NubType elementType) => $"(({CType.Create(new NubPointerType(elementType))}){slice}.data)";

    private string Expression(ExpressionNode expression)
    {
        // Returns C text and writes nothing. Compound results are parenthesized so they nest under
        // any operator, and integer literals are cast to their exact width. The smallest i64 is
        // written as -9223372036854775807LL - 1 because C reads a leading minus as negating a
        // literal that does not fit long long. Infinities use builtins since C has no literal for
        // them. A string literal's length is sizeof of the literal minus its terminator, e.g. "hi"
        // gives 2.
        return expression switch
        {
            AddressOfNode e => $"(&{Expression(e.LValue)})",
            ArrayIndexAccessNode e => $"{Expression(e.Target)}[{Expression(e.Index)}]",
            ArrayInitializerNode e => ArrayLiteral(e.Type, e.Values),
            BinaryExpressionNode e => Binary(e),
            BoolLiteralNode e => e.Value ? "true" : "false",
            ConstArrayIndexAccessNode e => $"{Expression(e.Target)}[{Expression(e.Index)}]",
            ConstArrayInitializerNode e => ArrayLiteral(e.Type, e.Values),
            ConstArrayToSliceNode e => $"(slice){{ {((NubConstArrayType)e.Array.Type).Size}, {Expression(e.Array)} }}",
            ConvertCStringToStringNode e => $"nub_cstring_to_string({Expression(e.Value)})",
            ConvertFloatNode e => $"(({CType.Create(e.Type)}){Expression(e.Value)})",
            ConvertIntNode e => $"(({CType.Create(e.Type)}){Expression(e.Value)})",
            CStringLiteralNode e => $"\"{e.Value}\"",
            DereferenceNode e => $"(*{Expression(e.Target)})",
            Float32LiteralNode e => float.IsInfinity(e.Value) ? "__builtin_inff()" : FloatText(e.Value.ToString("R", CultureInfo.InvariantCulture)) + "f",
            Float64LiteralNode e => double.IsInfinity(e.Value) ? "__builtin_inf()" : FloatText(e.Value.ToString("R", CultureInfo.InvariantCulture)),
            FloatToIntBuiltinNode e => $"(({CType.Create(e.Type)}){Expression(e.Value)})",
            FuncCallNode e => $"{Expression(e.Expression)}({string.Join(", ", e.Parameters.Select(Expression))})",
            FuncIdentifierNode e => FunctionName(e.Module, e.Name, e.ExternSymbol),
            I8LiteralNode e => $"((int8_t){e.Value})",
            I16LiteralNode e => $"((int16_t){e.Value})",
            I32LiteralNode e => $"((int32_t){e.Value})",
            I64LiteralNode e => e.Value == long.MinValue ? "((int64_t)(-9223372036854775807LL - 1))" : $"((int64_t){e.Value}LL)",
            SizeBuiltinNode e => $"((uint64_t)sizeof({CType.Create(e.TargetType, null, false)}))",
            SliceIndexAccessNode e => $"{SliceData(Expression(e.Target), e.Type)}[{Expression(e.Index)}]",
            StringLiteralNode e => $"(string){{ sizeof(\"{e.Value}\") - 1, \"{e.Value}\" }}",
            StructFieldAccessNode e => $"{Expression(e.Target)}.{e.Field}",
            StructInitializerNode e => StructLiteral(e),
            U8LiteralNode e => $"((uint8_t){e.Value})",
            U16LiteralNode e => $"((uint16_t){e.Value})",
            U32LiteralNode e => $"((uint32_t){e.Value}U)",
            U64LiteralNode e => $"((uint64_t){e.Value}ULL)",
            UnaryExpressionNode e => $"({(e.Operator == UnaryOperator.Negate ? "-" : "!")}{Expression(e.Operand)})",
            VariableIdentifierNode e => e.Name,
            _ => "0"
        };
    }

    /// <summary>
    /// A float literal always keeps a decimal point or an exponent.
    /// </summary>
    private static string FloatText(string text) => text.Contains('.') || text.Contains('E') ? text : text + ".0";

    /// <summary>
    /// A C compound literal: sized like the type for a const array, by its values for an array.
    /// </summary>
    private string ArrayLiteral(NubType type, List<ExpressionNode> values)
    {
        // For an array type the C type is the element type followed by [], so C sizes the literal
        // by its values; three values give a three-element array.
        var arrayType = type is NubArrayType array ? CType.Create(array.ElementType) + "[]" : CType.Create(type, null, false);
        return $"({arrayType}){Braces(values)}";
    }

    /// <summary>
    /// A compound literal with designated fields. A const array field takes an array literal as
    /// braces; any other array value is copied in after the literal is built.
    /// </summary>
    private string StructLiteral(StructInitializerNode initializer)
    {
        var type = CType.Create(initializer.Type);
        var fields = new List<string>();
        var copies = new List<(string Field, ExpressionNode Value)>();
        foreach (var (field, value) in initializer.Initializers)
        {
            if (value.Type is not NubConstArrayType)
            {
                fields.Add($".{field} = {Expression(value)}");
            }
            else if (value is ConstArrayInitializerNode array)
            {
                fields.Add($".{field} = {Braces(array.Values)}");
            }
            else
            {
                // Designated initializers zero any field left out, so these fields start zeroed
                // and are filled by the copies below.
                copies.Add((field, value));
            }
        }

        var literal = $"({type}){{ {string.Join(", ", fields)} }}";
        if (copies.Count == 0)
        {
            return literal;
        }

        var temp = Temp("struct");
        var copyCode = copies.Select(c => MemoryCopy(c.Value.Type, $"{temp}.{c.Field}", Expression(c.Value)) + "; ");
        // A GNU statement expression builds the struct in a temporary, copies each array field in,
        // and yields the temporary, so the result is still one expression, e.g. ({ T nub_struct_1
        // = (T){ .x = 1 }; __builtin_memcpy(nub_struct_1.a, ...); nub_struct_1; }).
        return $"({{ {type} {temp} = {literal}; {string.Concat(copyCode)}{temp}; }})";
    }

    /// <summary>
    /// Plus joins two strings or two cstrings into new memory; every other operator is C's.
    /// </summary>
    private string Binary(BinaryExpressionNode binary)
    {
        // Both sides are rendered before the operator is chosen, left first, so temporaries are
        // numbered in source order.
        var left = Expression(binary.Left);
        var right = Expression(binary.Right);
        if (binary.Operator == BinaryOperator.Plus && binary.Type is NubStringType)
        {
            return $"nub_string_concat({left}, {right})";
        }

        if (binary.Operator == BinaryOperator.Plus && binary.Type is NubCStringType)
        {
            return $"nub_cstring_concat({left}, {right})";
        }

        // A Plus reaching this switch is numeric, since string and cstring joins returned above.
        var op = binary.Operator switch
        {
            BinaryOperator.Equal => "==",
            BinaryOperator.NotEqual => "!=",
            BinaryOperator.GreaterThan => ">",
            BinaryOperator.GreaterThanOrEqual => ">=",
            BinaryOperator.LessThan => "<",
            BinaryOperator.LessThanOrEqual => "<=",
            BinaryOperator.LogicalAnd => "&&",
            BinaryOperator.LogicalOr => "||",
            BinaryOperator.Plus => "+",
            BinaryOperator.Minus => "-",
            BinaryOperator.Multiply => "*",
            BinaryOperator.Divide => "/",
            BinaryOperator.Modulo => "%",
            BinaryOperator.LeftShift => "<<",
            BinaryOperator.RightShift => ">>",
            BinaryOperator.BitwiseAnd => "&",
            BinaryOperator.BitwiseXor => "^",
            _ => "|"
        };
        // Each binary result is parenthesized, so the emitted C keeps the tree's grouping whatever
        // C's own precedence says.
        return $"({left} {op} {right})";
    }
}
