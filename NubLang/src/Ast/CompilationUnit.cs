namespace NubLang.Ast;

/// <summary>
/// One checked file: its own functions, and the structs and prototypes of every module it sees.
/// </summary>
public record CompilationUnit(List<FuncNode> Functions, List<NubStructType> ImportedStructs, List<FuncPrototypeNode> ImportedFunctions);
