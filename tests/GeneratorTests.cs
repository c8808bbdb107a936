using NubLang.Ast;
using NubLang.Generation;

namespace NubLang.Tests;

public class GeneratorTests
{
    private const string Prints = """
        extern "puts" func puts(s: cstring): i32
        extern "print_i64" func print_i64(v: i64)
        extern "print_u64" func print_u64(v: u64)
        extern "print_f64" func print_f64(v: f64)
        extern "print_string" func print_string(s: string)
        """;

    private static string MainModule(string body, string imports = "") => $$"""
        module "main"
        {{imports}}
        {{Prints}}
        extern "main" func main(): i32 {
        {{body}}
        }
        """;

    [Fact]
    public void GeneratedC_OfATwoModuleProgram_CompilesLinksAndRuns()
    {
        var (output, exitCode) = Nub.Run(("geometry.nub", """
            module "geometry"
            export struct Point { x: i32, y: i32 }
            export struct Path { points: [3]Point, kind: u8 = Kind.Closed }
            export enum Kind: u8 { Open, Closed = 7 }
            export func shift(p: ^Point, by: i32) { p^.x = p^.x + by; p^.y = p^.y + by }
            export func total(points: []Point): i64 {
                let sum: i64 = 0
                for p, i in points { sum = sum + p.x * p.y + @interpret(i64, i) }
                return sum
            }
            """), ("main.nub", MainModule("""
                let path = struct geometry::Path {
                    points = [struct geometry::Point { x = 1, y = 2 }, struct geometry::Point { x = 3, y = 4 }, struct geometry::Point { x = 5, y = 6 }]
                }
                geometry::shift(&path.points[0], 10)
                let n: i64 = 0
                while n < 3 { n = n + 1 }
                if path.kind == geometry::Kind.Closed { defer puts("closed") } else { puts("open") }
                defer print_string("total " + "done")
                print_i64(geometry::total(path.points) + n)
                return path.points[0].x
                """, "import \"geometry\"")));

        Assert.Equal("closed\n180\ntotal done\n", output);
        Assert.Equal(11, exitCode);
    }

    [Fact]
    public void Defers_RunInReverseBeforeReturnBreakAndBlockEnd_AfterTheReturnValue()
    {
        var (output, exitCode) = Nub.Run(("main.nub", MainModule("""
                defer print_i64(1)
                defer print_i64(2)
                let i: i64 = 0
                while true {
                    defer print_i64(10)
                    if i == 1 { defer print_i64(20); break }
                    i = i + 1
                }
                { defer print_i64(3); return value() }
            }
            func value(): i32 {
                print_i64(99)
                return 5
            """)));

        Assert.Equal("10\n20\n10\n99\n3\n2\n1\n", output);
        Assert.Equal(5, exitCode);
    }

    [Fact]
    public void ForLoops_WithAndWithoutIndex_CopyTheElementAndEvaluateTheTargetOnce()
    {
        var (output, _) = Nub.Run(("main.nub", MainModule("""
                let values = [10, 20]
                for v in values { v = 0; print_i64(v) }
                for v, i in once([7, 8]) { print_u64(i); print_i64(v) }
                for v in values { print_i64(v) }
                return 0
            }
            func once(s: []i64): []i64 {
                puts("once")
                return s
            """)));

        Assert.Equal("0\n0\nonce\n0\n7\n1\n8\n10\n20\n", output);
    }

    [Fact]
    public void Plus_JoinsStringsAndCStringsIntoNewMemory()
    {
        var (output, _) = Nub.Run(("main.nub", MainModule("""
                let s = "ab" + "cd"
                let c: cstring = "x"
                let joined = c + "yz" + c
                print_string(s + "!")
                puts(joined)
                print_string(joined)
                return 0
                """)));

        Assert.Equal("abcd!\nxyzx\nxyzx\n", output);
    }

    [Fact]
    public void Literals_KeepTheirTypesAtTheExtremes_AndIntegersWiden()
    {
        var (output, _) = Nub.Run(("main.nub", MainModule("""
                let big: u64 = 18446744073709551615
                let min: i64 = 0x8000000000000000
                let small: u8 = 200
                let negative: i8 = -1
                let wide: i64 = small + small
                let signExtended: i64 = negative
                print_u64(big / 3)
                print_i64(min)
                print_i64(wide)
                print_i64(signExtended)
                print_f64(7 / 2)
                return 0
                """)));

        Assert.Equal("6148914691236517205\n-9223372036854775808\n400\n-1\n3.5\n", output);
    }

    [Fact]
    public void APointerToAFunction_IsDeclaredAndCalledThrough()
    {
        var (_, exitCode) = Nub.Run(("main.nub", MainModule("""
                let f: func(i32): i32 = next
                let p: ^func(i32): i32 = &f
                let call = p^
                return call(41)
            }
            func next(v: i32): i32 {
                return v + 1
            """)));

        Assert.Equal(42, exitCode);
    }

    [Fact]
    public void CType_MakesConstArraysPointersByDefault_AndKeepsTheirSizeWhenAsked()
    {
        var array = new NubConstArrayType(new NubIntType(true, 32), 4);

        Assert.Equal("int32_t* a", CType.Create(array, "a"));
        Assert.Equal("int32_t a[4]", CType.Create(array, "a", false));
    }
}
