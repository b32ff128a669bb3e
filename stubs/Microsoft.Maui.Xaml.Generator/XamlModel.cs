// Stand-in for MAUI's XAML source generation (MAUI is not served here): what the generator keeps of
// one .xaml file after parsing it, independent of the compilation, so that it can be cached.

using System;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace Microsoft.Maui.Xaml.Generator
{
    /// <summary>A place in a .xaml file, turned into a <see cref="Location"/> when a diagnostic is reported.</summary>
    internal sealed class XamlLocation : IEquatable<XamlLocation>
    {
        public XamlLocation(string path, TextSpan span, LinePositionSpan lineSpan)
        {
            Path = path;
            Span = span;
            LineSpan = lineSpan;
        }

        public string Path { get; }

        public TextSpan Span { get; }

        public LinePositionSpan LineSpan { get; }

        public Location ToLocation()
        {
            return Location.Create(Path, Span, LineSpan);
        }

        public bool Equals(XamlLocation? other)
        {
            return other is not null && Path == other.Path && Span == other.Span && LineSpan == other.LineSpan;
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as XamlLocation);
        }

        public override int GetHashCode()
        {
            return unchecked((Path.GetHashCode() * 31) + Span.GetHashCode());
        }
    }

    /// <summary>A problem found while parsing, reported once the compilation is at hand.</summary>
    internal sealed class XamlProblem : IEquatable<XamlProblem>
    {
        public XamlProblem(DiagnosticDescriptor descriptor, XamlLocation location, params string[] arguments)
        {
            Descriptor = descriptor;
            Location = location;
            Arguments = new EquatableArray<string>(ImmutableArray.Create(arguments));
        }

        public DiagnosticDescriptor Descriptor { get; }

        public XamlLocation Location { get; }

        public EquatableArray<string> Arguments { get; }

        public Diagnostic ToDiagnostic()
        {
            return Diagnostic.Create(Descriptor, Location.ToLocation(), Arguments.Items.Cast<object>().ToArray());
        }

        public bool Equals(XamlProblem? other)
        {
            return other is not null && Descriptor.Id == other.Descriptor.Id && Location.Equals(other.Location) && Arguments.Equals(other.Arguments);
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as XamlProblem);
        }

        public override int GetHashCode()
        {
            return unchecked((Descriptor.Id.GetHashCode() * 31) + Location.GetHashCode());
        }
    }

    /// <summary>An element with x:Name in the page's own name scope.</summary>
    internal sealed class NamedElement : IEquatable<NamedElement>
    {
        public NamedElement(string name, string xmlNamespace, string localName, string? fieldModifier, XamlLocation location)
        {
            Name = name;
            XmlNamespace = xmlNamespace;
            LocalName = localName;
            FieldModifier = fieldModifier;
            Location = location;
        }

        public string Name { get; }

        public string XmlNamespace { get; }

        public string LocalName { get; }

        /// <summary>The C# accessibility from x:FieldModifier, or null for private.</summary>
        public string? FieldModifier { get; }

        public XamlLocation Location { get; }

        public bool Equals(NamedElement? other)
        {
            return other is not null && Name == other.Name && XmlNamespace == other.XmlNamespace && LocalName == other.LocalName
                && FieldModifier == other.FieldModifier && Location.Equals(other.Location);
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as NamedElement);
        }

        public override int GetHashCode()
        {
            return unchecked((Name.GetHashCode() * 31) + LocalName.GetHashCode());
        }
    }

    /// <summary>One .xaml file: its x:Class and named elements, or only problems when it can't be used.</summary>
    internal sealed class XamlFile : IEquatable<XamlFile>
    {
        public XamlFile(string path, string relativePath, string? className, XamlLocation? classLocation,
            EquatableArray<NamedElement> elements, EquatableArray<XamlProblem> problems)
        {
            Path = path;
            RelativePath = relativePath;
            ClassName = className;
            ClassLocation = classLocation;
            Elements = elements;
            Problems = problems;
        }

        public string Path { get; }

        /// <summary>The path relative to the project folder, with forward slashes.</summary>
        public string RelativePath { get; }

        /// <summary>The full x:Class, or null when the file has none (a resource dictionary) or can't be used.</summary>
        public string? ClassName { get; }

        public XamlLocation? ClassLocation { get; }

        public EquatableArray<NamedElement> Elements { get; }

        public EquatableArray<XamlProblem> Problems { get; }

        public bool Equals(XamlFile? other)
        {
            return other is not null && Path == other.Path && RelativePath == other.RelativePath && ClassName == other.ClassName
                && Equals(ClassLocation, other.ClassLocation) && Elements.Equals(other.Elements) && Problems.Equals(other.Problems);
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as XamlFile);
        }

        public override int GetHashCode()
        {
            return unchecked((Path.GetHashCode() * 31) + (ClassName?.GetHashCode() ?? 0));
        }
    }
}
