/*
 * Turns a sequence of types into a short name. Each type is encoded to a compact prefix code, and
 * the codes are joined with underscores. The joined text is then hashed with SHA-256 and cut to 16
 * lowercase hex characters, so equal type sequences always give the same name.
 */
using System.Security.Cryptography;
using System.Text;

namespace NubLang.Ast;

public static class NameMangler
{
    public static string Mangle(params IEnumerable<NubType> types) => ComputeShortHash(string.Join("_", types.Select(EncodeType)));

    /// <summary>
    /// Nested types are encoded recursively. Struct types encode by module and name only, so their
    /// fields never change the result, and any type without a case throws NotSupportedException.
    /// </summary>
    private static string EncodeType(NubType node) => node switch
    {
        NubVoidType          => "V",
        NubBoolType          => "B",
        NubIntType it        => (it.Signed ? "I" : "U") + it.Width.ToString(),
        NubFloatType ft      => "F" + ft.Width.ToString(),
        NubCStringType       => "CS",
        NubStringType        => "S",
        NubPointerType pt    => "P" + EncodeType(pt.BaseType),
        NubSliceType sl      => "A" + EncodeType(sl.ElementType),
        NubArrayType arr     => "AR" + EncodeType(arr.ElementType),
        NubConstArrayType ca => "CA" + ca.Size.ToString() + EncodeType(ca.ElementType),
        NubFuncType ft       => "FN(" + string.Join(",", ft.Parameters.Select(EncodeType)) + ")" + EncodeType(ft.ReturnType),
        NubStructType s      => "ST(" + s.Module + "." + s.Name + ")",
        _ => throw new NotSupportedException($"Cannot encode type: {node}"),
    };

    /// <summary>
    /// Keeps the first 8 bytes of the digest, which gives 16 hex characters.
    /// </summary>
    private static string ComputeShortHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)).AsSpan(..8)).ToLower();
}
