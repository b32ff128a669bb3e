// Stand-in for MAUI's XAML source generation (MAUI is not served here): for each .xaml AdditionalFile
// with x:Class, the partial class with a field per x:Name of the page's own name scope and
// InitializeComponent(), which loads the XAML at run time through the Microsoft.Maui stand-in's
// Extensions.LoadFromXaml and then looks the named elements up with FindByName.

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Microsoft.Maui.Xaml.Generator
{
    [Generator(LanguageNames.CSharp)]
    public sealed class XamlGenerator : IIncrementalGenerator
    {
        private const string MauiNamespace = "http://schemas.microsoft.com/dotnet/2021/maui";
        private const string FormsNamespace = "http://xamarin.com/schemas/2014/forms";
        private const string ToolkitNamespace = "http://schemas.microsoft.com/dotnet/2022/maui/toolkit";
        private const string FallbackType = "Microsoft.Maui.Controls.Element";

        private static readonly string[] MauiPrefixes =
        {
            "Microsoft.Maui.Controls.",
            "Microsoft.Maui.Controls.Shapes.",
            "Microsoft.Maui.",
        };

        private static readonly string[] ToolkitPrefixes =
        {
            "CommunityToolkit.Maui.Views.",
            "CommunityToolkit.Maui.Behaviors.",
            "CommunityToolkit.Maui.Converters.",
            "CommunityToolkit.Maui.",
        };

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var projectDir = context.AnalyzerConfigOptionsProvider.Select((options, _) =>
                options.GlobalOptions.TryGetValue("build_property.ProjectDir", out var dir) ? dir : string.Empty);

            var files = context.AdditionalTextsProvider
                .Where(text => text.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Combine(projectDir)
                .Select((pair, cancellationToken) => XamlParser.Parse(pair.Left.Path, RelativePath(pair.Left.Path, pair.Right),
                    pair.Left.GetText(cancellationToken), cancellationToken));

            context.RegisterSourceOutput(files.Collect().Combine(context.CompilationProvider),
                (output, pair) => Generate(output, pair.Left, pair.Right));
        }

        private static string RelativePath(string path, string projectDir)
        {
            var relative = path;
            if (projectDir.Length > 0 && path.StartsWith(projectDir, StringComparison.OrdinalIgnoreCase))
            {
                relative = path.Substring(projectDir.Length).TrimStart('/', '\\');
            }
            return relative.Replace('\\', '/');
        }

        private static void Generate(SourceProductionContext output, ImmutableArray<XamlFile> files, Compilation compilation)
        {
            var generatedFrom = new Dictionary<string, XamlFile>(StringComparer.Ordinal);
            var hintNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var types = new Dictionary<string, INamedTypeSymbol?>(StringComparer.Ordinal);

            // in path order, so that which of two files with one x:Class wins does not depend on the build
            foreach (var file in files.OrderBy(f => f.Path, StringComparer.Ordinal))
            {
                output.CancellationToken.ThrowIfCancellationRequested();
                foreach (var problem in file.Problems)
                {
                    output.ReportDiagnostic(problem.ToDiagnostic());
                }
                if (file.ClassName is null)
                {
                    continue;
                }

                var classLocation = file.ClassLocation!.ToLocation();
                if (generatedFrom.TryGetValue(file.ClassName, out var first))
                {
                    output.ReportDiagnostic(Diagnostic.Create(Diagnostics.DuplicateClass, classLocation,
                        file.RelativePath, file.ClassName, first.RelativePath));
                    continue;
                }

                var classSymbol = compilation.Assembly.GetTypeByMetadataName(file.ClassName);
                var refusal = classSymbol is null ? RefusalOfMissing(compilation, file.ClassName) : Refusal(classSymbol, output.CancellationToken);
                if (refusal != null)
                {
                    output.ReportDiagnostic(Diagnostic.Create(Diagnostics.ClassNotExtensible, classLocation,
                        file.RelativePath, file.ClassName, refusal));
                    continue;
                }
                generatedFrom.Add(file.ClassName, file);

                var source = Source(output, file, classSymbol, compilation, types);
                var hintName = file.ClassName + ".xaml.g.cs";
                for (var i = 2; !hintNames.Add(hintName); i++)
                {
                    hintName = file.ClassName + "." + i + ".xaml.g.cs";
                }
                output.AddSource(hintName, source);
            }
        }

        /// <summary>Why a class not declared in this compilation can't get a part here, or null when it can.</summary>
        private static string? RefusalOfMissing(Compilation compilation, string className)
        {
            var elsewhere = compilation.GetTypesByMetadataName(className).FirstOrDefault();
            return elsewhere is null ? null : "is declared in the referenced assembly " + elsewhere.ContainingAssembly.Name;
        }

        /// <summary>Why the class declared in this compilation can't get a generated partial part, or null when it can.</summary>
        private static string? Refusal(INamedTypeSymbol classSymbol, CancellationToken cancellationToken)
        {
            if (classSymbol.TypeKind != TypeKind.Class || classSymbol.IsRecord)
            {
                return "is not a class";
            }
            if (classSymbol.IsStatic)
            {
                return "is a static class";
            }
            if (classSymbol.IsGenericType)
            {
                return "is generic";
            }
            foreach (var reference in classSymbol.DeclaringSyntaxReferences)
            {
                if (reference.GetSyntax(cancellationToken) is TypeDeclarationSyntax declaration
                    && !declaration.Modifiers.Any(SyntaxKind.PartialKeyword))
                {
                    return "is declared without 'partial' in " + reference.SyntaxTree.FilePath;
                }
            }
            return null;
        }

        private static string Source(SourceProductionContext output, XamlFile file, INamedTypeSymbol? classSymbol,
            Compilation compilation, Dictionary<string, INamedTypeSymbol?> types)
        {
            var className = file.ClassName!;
            var dot = className.LastIndexOf('.');
            var ns = dot < 0 ? null : className.Substring(0, dot);
            var simpleName = className.Substring(dot + 1);

            // the fields: each named element whose name the code-behind does not own
            var fields = new List<(NamedElement Element, string Type)>();
            foreach (var element in file.Elements)
            {
                if (classSymbol != null && !classSymbol.GetMembers(element.Name).IsEmpty)
                {
                    continue;
                }

                var type = Resolve(compilation, element.XmlNamespace, element.LocalName, types);
                if (type is null)
                {
                    var fallback = Find(compilation, FallbackType, null);
                    output.ReportDiagnostic(Diagnostic.Create(Diagnostics.UnresolvedType, element.Location.ToLocation(),
                        file.RelativePath, element.LocalName, element.XmlNamespace, element.Name, fallback is null ? "nothing: no field" : FallbackType));
                    if (fallback is null)
                    {
                        continue;
                    }
                    type = fallback;
                }
                fields.Add((element, type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat)));
            }
            var withInitializeComponent = classSymbol is null || classSymbol.GetMembers("InitializeComponent").IsEmpty;

            var builder = new StringBuilder();
            var indent = ns is null ? string.Empty : "    ";
            builder.Append("// <auto-generated/> from ").Append(file.RelativePath).Append('\n');
            if (ns != null)
            {
                builder.Append("namespace ").Append(ns).Append('\n');
                builder.Append("{\n");
            }
            builder.Append(indent).Append("partial class ").Append(simpleName).Append('\n');
            builder.Append(indent).Append("{\n");
            foreach (var (element, type) in fields)
            {
                builder.Append(indent).Append("    ").Append(element.FieldModifier ?? "private").Append(' ')
                    .Append(type).Append(' ').Append(Identifier(element.Name)).Append(";\n");
            }
            if (withInitializeComponent)
            {
                if (fields.Count > 0)
                {
                    builder.Append('\n');
                }
                builder.Append(indent).Append("    private void InitializeComponent()\n");
                builder.Append(indent).Append("    {\n");
                builder.Append(indent).Append("        global::Microsoft.Maui.Controls.Xaml.Extensions.LoadFromXaml(this, typeof(")
                    .Append(Identifier(simpleName)).Append("));\n");
                foreach (var (element, type) in fields)
                {
                    builder.Append(indent).Append("        ").Append(Identifier(element.Name))
                        .Append(" = global::Microsoft.Maui.Controls.NameScopeExtensions.FindByName<").Append(type)
                        .Append(">(this, \"").Append(element.Name).Append("\");\n");
                }
                builder.Append(indent).Append("    }\n");
            }
            builder.Append(indent).Append("}\n");
            if (ns != null)
            {
                builder.Append("}\n");
            }
            return builder.ToString();
        }

        private static string Identifier(string name)
        {
            return SyntaxFacts.GetKeywordKind(name) == SyntaxKind.None ? name : "@" + name;
        }

        /// <summary>The type of an element, from its XML namespace and name; null when not found.</summary>
        private static INamedTypeSymbol? Resolve(Compilation compilation, string xmlNamespace, string localName,
            Dictionary<string, INamedTypeSymbol?> cache)
        {
            var key = xmlNamespace + "|" + localName;
            if (cache.TryGetValue(key, out var cached))
            {
                return cached;
            }

            IEnumerable<string> prefixes;
            string? assembly = null;
            if (xmlNamespace == MauiNamespace || xmlNamespace == FormsNamespace)
            {
                prefixes = MauiPrefixes;
            }
            else if (xmlNamespace == ToolkitNamespace)
            {
                prefixes = ToolkitPrefixes;
            }
            else if (TryClrNamespace(xmlNamespace, out var clrNamespace, out assembly))
            {
                prefixes = new[] { clrNamespace.Length == 0 ? string.Empty : clrNamespace + "." };
            }
            else
            {
                prefixes = Array.Empty<string>();
            }

            INamedTypeSymbol? found = null;
            foreach (var prefix in prefixes)
            {
                found = Find(compilation, prefix + localName, assembly);
                if (found != null)
                {
                    break;
                }
            }
            cache[key] = found;
            return found;
        }

        /// <summary>"clr-namespace:X", "clr-namespace:X;assembly=Y" or "using:X".</summary>
        private static bool TryClrNamespace(string xmlNamespace, out string clrNamespace, out string? assembly)
        {
            clrNamespace = string.Empty;
            assembly = null;
            string rest;
            if (xmlNamespace.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                rest = xmlNamespace.Substring("clr-namespace:".Length);
            }
            else if (xmlNamespace.StartsWith("using:", StringComparison.Ordinal))
            {
                rest = xmlNamespace.Substring("using:".Length);
            }
            else
            {
                return false;
            }

            var parts = rest.Split(';');
            clrNamespace = parts[0].Trim();
            foreach (var part in parts.Skip(1))
            {
                var equals = part.IndexOf('=');
                if (equals > 0 && part.Substring(0, equals).Trim() == "assembly")
                {
                    assembly = part.Substring(equals + 1).Trim();
                }
            }
            return true;
        }

        /// <summary>
        /// A type by metadata name that this compilation can use: the one in the named assembly if any,
        /// else the one in this compilation, else the only (or first) one in its references.
        /// </summary>
        private static INamedTypeSymbol? Find(Compilation compilation, string metadataName, string? assembly)
        {
            var candidates = compilation.GetTypesByMetadataName(metadataName)
                .Where(t => compilation.IsSymbolAccessibleWithin(t, compilation.Assembly))
                .ToList();
            if (candidates.Count == 0)
            {
                return null;
            }
            return candidates.FirstOrDefault(t => assembly != null && t.ContainingAssembly.Name == assembly)
                ?? candidates.FirstOrDefault(t => SymbolEqualityComparer.Default.Equals(t.ContainingAssembly, compilation.Assembly))
                ?? candidates[0];
        }
    }
}
