/*
 * Holds one value that is either a T1 or a T2, stored as an object and told apart at runtime by
 * type patterns. Match runs the callback for the stored value's type, and IsCase1 and IsCase2 give
 * try-style checks. Implicit conversions let either type be assigned to a Variant directly.
 */
using System.Diagnostics.CodeAnalysis;

namespace NubLang;

public readonly struct Variant<T1, T2>
{
    private readonly object _value;

    public Variant()
    {
        // A Variant must be built from a value, so the parameterless constructor throws.
        throw new InvalidOperationException("Variant must be initialized with a value");
    }

    public Variant(T1 value)
    {
        _value = value;
    }

    public Variant(T2 value)
    {
        _value = value;
    }

    public void Match(Action<T1> on1, Action<T2> on2)
    {
        switch (_value)
        {
            // T1 is checked before T2, so a value that matches both types goes to on1.
            case T1 f1:
                on1(f1);
                break;
            case T2 f2:
                on2(f2);
                break;
            // A null stored value matches neither type pattern, so it ends up here.
            default:
                throw new InvalidCastException();
        }
    }

    public T Match<T>(Func<T1, T> on1, Func<T2, T> on2)
    {
        return _value switch
        {
            T1 f1 => on1(f1),
            T2 f2 => on2(f2),
            _ => throw new InvalidCastException()
        };
    }

    /// <summary>
    /// With NotNullWhen(true), nullable analysis treats value as set only when this returns true. A
    /// false result leaves value at its default.
    /// </summary>
    public bool IsCase1([NotNullWhen(true)] out T1? value)
    {
        switch (_value)
        {
            case T1 f1:
                value = f1;
                return true;
            default:
                value = default;
                return false;
        }
    }

    public bool IsCase2([NotNullWhen(true)] out T2? value)
    {
        switch (_value)
        {
            case T2 f2:
                value = f2;
                return true;
            default:
                value = default;
                return false;
        }
    }

    public static implicit operator Variant<T1, T2>(T1 value) => new(value);

    public static implicit operator Variant<T1, T2>(T2 value) => new(value);
}
