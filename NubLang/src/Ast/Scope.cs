/*
 * Scopes form a chain that holds declared variables and an optional return type; each lookup
 * checks the current scope first, then walks up through the parents.
 */
namespace NubLang.Ast;

public class Scope
{
    private readonly Scope? _parent;
    private NubType? _returnType;

    private readonly List<Variable> _variables;

    public Scope(string module, Scope? parent = null)
    {
        _parent = parent;
        _variables = [];
        Module = module;
    }

    public string Module { get; }

    public void DeclareVariable(Variable variable)
    {
        _variables.Add(variable);
    }

    public void SetReturnType(NubType returnType)
    {
        _returnType = returnType;
    }

    public NubType? GetReturnType()
    {
        // A nested scope with no return type of its own takes the nearest ancestor's, or null if
        // none is set.
        return _returnType ?? _parent?.GetReturnType();
    }

    public Variable? LookupVariable(string name)
    {
        // This scope's variables come before the parent's, so an inner name shadows an outer one,
        // and within one scope the first declared wins.
        return _variables.FirstOrDefault(x => x.Name == name) ?? _parent?.LookupVariable(name);
    }

    public Scope SubScope()
    {
        return new Scope(Module, this);
    }
}
