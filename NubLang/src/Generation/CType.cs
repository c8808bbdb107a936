/*
 * Turns a NubType into the C source text for that type, optionally with a variable name woven into
 * the declaration. Create picks a branch by type kind, and the integer, float, pointer, array and
 * function helpers call back into Create for element, base, return and parameter types, so nested
 * types are built recursively. Nested calls pass no name. Pointer-to-function is the exception: it
 * threads its name into the helper because C places the name inside "(*name)" rather than after
 * the type.
 */
using NubLang.Ast;
using System.Linq;

namespace NubLang.Generation;

public static class CType
{
    /// <summary>
    /// With variableName null the result is a bare type usable in casts or parameter lists.
    /// constArraysAsPointers only affects this outermost call. Every recursive call uses the
    /// default true, so a fixed-size array nested inside another type always becomes an element
    /// pointer.
    /// </summary>
    public static string Create(
        NubType type,
        string? variableName = null,
        bool constArraysAsPointers = true
    )
    {
        return type switch
        {
            NubVoidType => "void" + (variableName != null ? " " + variableName : ""),
            NubBoolType => "bool" + (variableName != null ? " " + variableName : ""),
            NubIntType intType => CreateIntType(intType, variableName),
            NubFloatType floatType => CreateFloatType(floatType, variableName),
            NubCStringType => "char*" + (variableName != null ? " " + variableName : ""),
            NubPointerType ptr => CreatePointerType(ptr, variableName),
            NubSliceType => "slice" + (variableName != null ? " " + variableName : ""),
            NubStringType => "string" + (variableName != null ? " " + variableName : ""),
            NubConstArrayType arr => CreateConstArrayType(
                arr,
                variableName,
                !constArraysAsPointers
            ),
            NubArrayType arr => CreateArrayType(arr, variableName),
            NubFuncType fn => CreateFuncType(fn, variableName),
            NubStructType str => str.Module + "_" + str.Name + (variableName != null ? " " + variableName : ""),
            _ => throw new System.NotSupportedException(
                $"C type generation not supported for: {type}"
            ),
        };
    }

    private static string CreateIntType(NubIntType intType, string? varName)
    {
        // Only widths 8, 16, 32 and 64 map to a stdint type, so an unsigned 32-bit int becomes
        // "uint32_t". Any other width throws.
        string cType = intType.Width switch
        {
            8 => intType.Signed ? "int8_t" : "uint8_t",
            16 => intType.Signed ? "int16_t" : "uint16_t",
            32 => intType.Signed ? "int32_t" : "uint32_t",
            64 => intType.Signed ? "int64_t" : "uint64_t",
            _ => throw new System.NotSupportedException(
                $"Unsupported integer width: {intType.Width}"
            ),
        };
        return cType + (varName != null ? " " + varName : "");
    }

    private static string CreateFloatType(NubFloatType floatType, string? varName)
    {
        // Only 32 and 64 bits are accepted, mapping to C's float and double.
        string cType = floatType.Width switch
        {
            32 => "float",
            64 => "double",
            _ => throw new System.NotSupportedException(
                $"Unsupported float width: {floatType.Width}"
            ),
        };
        return cType + (varName != null ? " " + varName : "");
    }

    private static string CreatePointerType(NubPointerType ptr, string? varName)
    {
        // A pointer to a function type puts its "*" and name inside the function-pointer text.
        if (ptr.BaseType is NubFuncType fn)
        {
            // For example, a pointer named f to a function returning int32 and taking bool
            // produces "int32_t (**f)(bool)". With no name, "*" + null is "*", giving "int32_t
            // (**)(bool)".
            return CreateFuncType(fn, "*" + varName);
        }
        // The base type is built unnamed and "*" is appended, so nested pointers stack. A pointer
        // to a pointer to uint8 named p gives "uint8_t** p".
        return Create(ptr.BaseType, null) + "*" + (varName != null ? " " + varName : "");
    }

    private static string CreateConstArrayType(
        NubConstArrayType arr,
        string? varName,
        bool keepSize
    )
    {
        // The element type uses the default flag, so inner fixed-size arrays decay to pointers
        // even when this one keeps its size.
        string elementCType = Create(arr.ElementType, null);
        if (!keepSize)
        {
            return elementCType + "*" + (varName != null ? " " + varName : "");
        }

        if (varName != null)
        {
            // C puts the size after the declared name, as in "int32_t buf[4]".
            return $"{elementCType} {varName}[{arr.Size}]";
        }

        return $"{elementCType}[{arr.Size}]";
    }

    private static string CreateArrayType(NubArrayType arr, string? varName)
    {
        string elementCType = Create(arr.ElementType, null);
        // Arrays without a fixed size are lowered to a plain element pointer.
        return elementCType + "*" + (varName != null ? " " + varName : "");
    }

    private static string CreateFuncType(NubFuncType fn, string? varName)
    {
        string returnType = Create(fn.ReturnType, null);
        string paramTypes = string.Join(
            ", ",
            fn.Parameters.Select(p => Create(p, null))
        );
        // An empty parameter list becomes "void" because in C "()" leaves the arguments
        // unspecified rather than declaring none.
        if (string.IsNullOrEmpty(paramTypes))
        {
            paramTypes = "void";
        }
        if (varName != null)
        {
            // For example, "void (*cb)(int32_t, double)".
            return $"{returnType} (*{varName})({paramTypes})";
        }
        return $"{returnType} (*)({paramTypes})";
    }
}
