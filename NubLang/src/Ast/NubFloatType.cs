namespace NubLang.Ast;

/// <summary>
/// Two float types are equal only when their widths match, so f32 and f64 are distinct types with
/// distinct hashes.
/// </summary>
public sealed class NubFloatType(int width) : NubType
{
    public int Width { get; } = width;

    public override string ToString() => $"f{Width}";

    public override bool Equals(NubType? other) => other is NubFloatType f && f.Width == Width;

    public override int GetHashCode() => HashCode.Combine(GetType(), Width);
}
