/*
 * Runs the checker through Nub.Check on a shared library module plus a main module, then asserts
 * on the typed trees and diagnostics it returns. Units come back in input order, so units[1] is
 * always main. A last test checks that NameMangler keeps array kinds and sizes apart.
 */
using NubLang.Ast;

namespace NubLang.Tests;

public class TypeCheckerTests
{
    /// <summary>
    /// Lib exports a struct of two i32 fields, an enum backed by u8 and a function taking i64, so
    /// callers exercise imports, field types and integer widening.
    /// </summary>
    private const string Lib = """
        module "lib"
        export struct Point { x: i32, y: i32 }
        export enum Color: u8 { Red, Green }
        export func twice(v: i64): i64 { return v * 2 }
        """;

    [Fact]
    public void Check_AcceptsATwoModuleProgramWithAnImport()
    {
        var (units, diagnostics) = Nub.Check(("lib.nub", Lib), ("main.nub", """
            module "main"
            import "lib"
            func main(): i64 {
                let p = struct lib::Point { x = 1, y = 2 }
                let c: u8 = lib::Color.Green
                return lib::twice(p.x)
            }
            """));

        Assert.Empty(diagnostics);
        var main = Assert.Single(units[1].Functions);
        // p.x is i32 but twice takes i64, so the checker wraps the argument in a ConvertIntNode
        // that widens it from 32 to 64 bits.
        Assert.True(main.Body!.Statements[^1] is ReturnNode
        {
            Value: FuncCallNode { Expression: FuncIdentifierNode { Module: "lib", Name: "twice" }, Parameters: [ConvertIntNode { StartWidth: 32, TargetWidth: 64 }] }
        });
        Assert.Contains(units[1].ImportedStructs, s => s.Module == "lib" && s.Name == "Point");
    }

    [Fact]
    public void Check_ReportsTypedMistakesAtTheirPositionsAndChecksTheRest()
    {
        var (units, diagnostics) = Nub.Check(("lib.nub", Lib), ("main.nub", """
            module "main"
            func main(): i64 {
                let a: i32 = true
                let b = lib::twice(1)
                let c = twice(1, 2)
                let d = nope
                let big: u8 = 300
                let color = struct Shade { }
                let point = struct Pair { x = true }
                let same = 1 == false
                let e: i64 = 3
                return e
            }
            func twice(v: i64): i64 { return v }
            func flag(v: i64): bool { return v }
            enum Shade { Dark }
            struct Pair { x: i32 }
            """));

        // Describe formats each diagnostic as file:line:column message. lib::twice fails because
        // this main has no import of lib. twice(1, 2) resolves to main's own one-parameter twice.
        Assert.Equal(
        [
            "main.nub:3:18 Cannot assign bool to variable of type i32",
            "main.nub:4:13 Module lib not found",
            "main.nub:5:22 Function func(i64): i64 expects 1 parameters but got 2",
            "main.nub:6:13 There is no identifier named nope",
            "main.nub:7:19 Literal 300 does not fit type u8",
            "main.nub:8:17 The type of a struct initializer must be a struct",
            "main.nub:9:35 Cannot assign bool to field x of type i32",
            "main.nub:10:21 Right operand of type bool does not match left operand of type i64",
            "main.nub:15:34 Cannot return i64 from a function that returns bool",
        ], Nub.Describe(diagnostics));
        // Every statement before e has an error, and only e and the return stay in main's body.
        // All three functions, flag included, are still kept.
        Assert.True(units[1].Functions[0].Body!.Statements is [VariableDeclarationNode { Name: "e" }, ReturnNode]);
        Assert.Equal(3, units[1].Functions.Count);
    }

    [Fact]
    public void NameMangler_GivesEachArrayKindAndSizeItsOwnName()
    {
        var i32 = new NubIntType(true, 32);
        string[] names = [NameMangler.Mangle(new NubArrayType(i32)), NameMangler.Mangle(new NubConstArrayType(i32, 4)),
            NameMangler.Mangle(new NubConstArrayType(i32, 8)), NameMangler.Mangle(new NubSliceType(i32))];

        // A plain array, constant arrays of sizes 4 and 8 and a slice of the same element type
        // must all mangle to different names.
        Assert.Equal(4, names.Distinct().Count());
    }
}
