// Stand-in for MAUI's XAML source generation (MAUI is not served here): the warnings the generator
// reports, each pointing at the .xaml file and element concerned.

using Microsoft.CodeAnalysis;

namespace Microsoft.Maui.Xaml.Generator
{
    internal static class Diagnostics
    {
        private const string Category = "XamlGenerator";

        public static readonly DiagnosticDescriptor UnresolvedType = new DiagnosticDescriptor(
            "XG0001",
            "XAML element type not found",
            "{0}: the type of <{1}> (xmlns \"{2}\", x:Name \"{3}\") was not found in the compilation; the field is typed {4}",
            Category, DiagnosticSeverity.Warning, isEnabledByDefault: true);

        public static readonly DiagnosticDescriptor InvalidXaml = new DiagnosticDescriptor(
            "XG0002",
            "XAML file can't be read",
            "{0}: {1}; nothing is generated for this file",
            Category, DiagnosticSeverity.Warning, isEnabledByDefault: true);

        public static readonly DiagnosticDescriptor DuplicateClass = new DiagnosticDescriptor(
            "XG0003",
            "x:Class used by two XAML files",
            "{0}: x:Class \"{1}\" is already generated from {2}; nothing is generated for this file",
            Category, DiagnosticSeverity.Warning, isEnabledByDefault: true);

        public static readonly DiagnosticDescriptor ClassNotExtensible = new DiagnosticDescriptor(
            "XG0004",
            "x:Class can't take a generated part",
            "{0}: x:Class \"{1}\" {2}; nothing is generated for this file",
            Category, DiagnosticSeverity.Warning, isEnabledByDefault: true);

        public static readonly DiagnosticDescriptor UnusableName = new DiagnosticDescriptor(
            "XG0005",
            "x:Name gets no field",
            "{0}: x:Name \"{1}\" {2}; it gets no field",
            Category, DiagnosticSeverity.Warning, isEnabledByDefault: true);

        public static readonly DiagnosticDescriptor InvalidClassName = new DiagnosticDescriptor(
            "XG0006",
            "x:Class is not a class name",
            "{0}: x:Class \"{1}\" is not a namespace-qualified C# class name; nothing is generated for this file",
            Category, DiagnosticSeverity.Warning, isEnabledByDefault: true);

        public static readonly DiagnosticDescriptor UnknownFieldModifier = new DiagnosticDescriptor(
            "XG0007",
            "Unknown x:FieldModifier",
            "{0}: x:FieldModifier \"{1}\" is not one of Private, Public, Protected, Internal, NotPublic; the field is private",
            Category, DiagnosticSeverity.Warning, isEnabledByDefault: true);
    }
}
