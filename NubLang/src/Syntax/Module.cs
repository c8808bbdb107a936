/*
 * Groups parsed syntax trees by module name, merging each tree's definitions into a single Module
 * per name. Callers then query a module's structs, functions or enums, which by default keeps only
 * the exported ones.
 */
using System.Linq;

namespace NubLang.Syntax;

public sealed class Module
{
    public static Dictionary<string, Module> Collect(List<SyntaxTree> syntaxTrees)
    {
        Dictionary<string, Module> modules = new();

        foreach (SyntaxTree syntaxTree in syntaxTrees)
        {
            // Trees that share a module name add to the same Module in input order, so two trees
            // named "math" produce one entry holding both sets of definitions.
            if (!modules.TryGetValue(syntaxTree.ModuleName, out Module? module))
            {
                module = new Module();
                modules.Add(syntaxTree.ModuleName, module);
            }

            module._definitions.AddRange(syntaxTree.Definitions);
        }

        return modules;
    }

    private readonly List<DefinitionSyntax> _definitions = [];

    /// <summary>
    /// When includePrivate is true, every struct is returned; when it is false, only exported ones
    /// are kept. Each call builds a new list.
    /// </summary>
    public List<StructSyntax> Structs(bool includePrivate) =>
        _definitions
            .OfType<StructSyntax>()
            .Where(x => x.Exported || includePrivate)
            .ToList();

    public List<FuncSyntax> Functions(bool includePrivate) =>
        _definitions
            .OfType<FuncSyntax>()
            .Where(x => x.Exported || includePrivate)
            .ToList();

    public List<EnumSyntax> Enums(bool includePrivate) =>
        _definitions
            .OfType<EnumSyntax>()
            .Where(x => x.Exported || includePrivate)
            .ToList();
}
