/*
 * A type model with value equality: each subclass compares its own fields and mixes its runtime
 * type into its hash. The operators and object.Equals all reach the same typed Equals.
 */
using System;

namespace NubLang.Ast
{
    public abstract class NubType : IEquatable<NubType>
    {
        /// <summary>
        /// Sends untyped equality to the subclass's typed Equals, so object.Equals and the
        /// operators agree with it.
        /// </summary>
        public override bool Equals(object? obj) => obj is NubType other && this.Equals(other);

        // Some boilerplate that the compiler would normally generate for us if this class were a proper record
        public static bool operator ==(NubType left, NubType right) => object.Equals(left, right);
        public static bool operator !=(NubType left, NubType right) => !object.Equals(left, right);

        /// <summary>
        /// Overrides must keep GetHashCode consistent with this, because equal objects must hash
        /// alike.
        /// </summary>
        public abstract bool Equals(NubType? other);
        public abstract override int GetHashCode();
        public abstract override string ToString();
    }

    public class NubVoidType : NubType
    {
        public override string ToString() => "void";
        public override bool Equals(NubType? other) => other is NubVoidType;
        /// <summary>
        /// All void instances are equal, so the hash depends on the type alone.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(typeof(NubVoidType));
    }

    public sealed class NubIntType(bool signed, int width) : NubType
    {
        public bool Signed { get; } = signed;
        public int Width { get; } = width;

        /// <summary>
        /// Prints the sign letter followed by the width, so signed 64 gives i64 and unsigned 8
        /// gives u8.
        /// </summary>
        public override string ToString() => $"{(this.Signed ? 'i' : 'u')}{this.Width}";

        public override bool Equals(NubType? other) => other is NubIntType otherInt && otherInt.Width == this.Width && otherInt.Signed == this.Signed;

        public override int GetHashCode() => HashCode.Combine(typeof(NubIntType), this.Signed, this.Width);
    }
}
