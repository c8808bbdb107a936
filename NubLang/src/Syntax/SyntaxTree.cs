/*
 * One parsed module: its name, its imported names and its top-level definitions.
 */
using System.Collections.Generic;

namespace NubLang.Syntax;

public record SyntaxTree(
    List<DefinitionSyntax> Definitions, 
    string ModuleName,
    List<string> Imports
);
