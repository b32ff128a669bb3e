// Stand-in for MAUI's XAML source generation (MAUI is not served here): reads one .xaml file with
// System.Xml.Linq and keeps its x:Class and the x:Name elements of the page's own name scope.

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;

namespace Microsoft.Maui.Xaml.Generator
{
    /// <summary>
    /// Parses the text with XDocument, keeping line info for locations. An unreadable text, XML
    /// that isn't well-formed, a root without x:Class, or an x:Class that isn't a dotted list of
    /// non-keyword identifiers gives an XamlFile with no class or elements, only its problems.
    /// Otherwise each element with x:Name is kept unless it is a property element (a dot in its
    /// name) or sits under a DataTemplate or ControlTemplate. A name that isn't a C# identifier,
    /// equals the class's simple name or InitializeComponent, or repeats an earlier one becomes a
    /// problem instead. x:FieldModifier maps to a C# accessibility, and private maps to null.
    /// </summary>
    internal static class XamlParser
    {
        public const string XamlNamespace = "http://schemas.microsoft.com/winfx/2009/xaml";

        // the older XAML language namespace, which MAUI also accepts for x:Class and x:Name
        private const string XamlNamespace2006 = "http://schemas.microsoft.com/winfx/2006/xaml";

        public static XamlFile Parse(string path, string relativePath, SourceText? text, CancellationToken cancellationToken)
        {
            var problems = ImmutableArray.CreateBuilder<XamlProblem>();
            if (text is null)
            {
                problems.Add(new XamlProblem(Diagnostics.InvalidXaml, At(path, text, 1, 1, 0), relativePath, "the file can't be read"));
                return Unusable(path, relativePath, problems);
            }

            XDocument document;
            try
            {
                document = XDocument.Parse(text.ToString(), LoadOptions.SetLineInfo);
            }
            catch (XmlException e)
            {
                problems.Add(new XamlProblem(Diagnostics.InvalidXaml, At(path, text, e.LineNumber, e.LinePosition, 1), relativePath,
                    "it is not well-formed XML (" + e.Message + ")"));
                return Unusable(path, relativePath, problems);
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                problems.Add(new XamlProblem(Diagnostics.InvalidXaml, At(path, text, 1, 1, 0), relativePath,
                    "it can't be parsed (" + e.Message + ")"));
                return Unusable(path, relativePath, problems);
            }

            var root = document.Root;
            var classAttribute = root is null ? null : XAttribute(root, "Class");
            if (root is null || classAttribute is null)
            {
                // a resource dictionary or a page without code-behind: nothing to generate
                return Unusable(path, relativePath, problems);
            }

            var className = classAttribute.Value.Trim();
            var classLocation = At(path, text, classAttribute, classAttribute.Name.LocalName.Length + 2);
            if (!IsClassName(className))
            {
                problems.Add(new XamlProblem(Diagnostics.InvalidClassName, classLocation, relativePath, className));
                return Unusable(path, relativePath, problems);
            }
            var simpleName = className.Substring(className.LastIndexOf('.') + 1);

            var elements = ImmutableArray.CreateBuilder<NamedElement>();
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (var element in root.DescendantsAndSelf())
            {
                cancellationToken.ThrowIfCancellationRequested();
                var nameAttribute = XAttribute(element, "Name");
                if (nameAttribute is null || element.Name.LocalName.IndexOf('.') >= 0 || InOtherNameScope(element))
                {
                    continue;
                }

                var name = nameAttribute.Value.Trim();
                var location = At(path, text, element, QualifiedLength(element));
                string? reason = null;
                if (!SyntaxFacts.IsValidIdentifier(name))
                {
                    reason = "is not a C# identifier";
                }
                else if (name == simpleName)
                {
                    reason = "is the name of the class itself";
                }
                else if (name == "InitializeComponent")
                {
                    reason = "is the name of the generated method";
                }
                else if (!seen.Add(name))
                {
                    reason = "is used twice in this file";
                }
                if (reason != null)
                {
                    problems.Add(new XamlProblem(Diagnostics.UnusableName, location, relativePath, name, reason));
                    continue;
                }

                string? modifier = null;
                var modifierAttribute = XAttribute(element, "FieldModifier");
                if (modifierAttribute != null)
                {
                    modifier = FieldModifier(modifierAttribute.Value);
                    if (modifier is null)
                    {
                        problems.Add(new XamlProblem(Diagnostics.UnknownFieldModifier,
                            At(path, text, modifierAttribute, modifierAttribute.Name.LocalName.Length + 2), relativePath, modifierAttribute.Value));
                    }
                    else if (modifier == "private")
                    {
                        modifier = null;
                    }
                }

                elements.Add(new NamedElement(name, element.Name.NamespaceName, element.Name.LocalName, modifier, location));
            }

            return new XamlFile(path, relativePath, className, classLocation,
                new EquatableArray<NamedElement>(elements.ToImmutable()), new EquatableArray<XamlProblem>(problems.ToImmutable()));
        }

        private static XamlFile Unusable(string path, string relativePath, ImmutableArray<XamlProblem>.Builder problems)
        {
            return new XamlFile(path, relativePath, null, null,
                new EquatableArray<NamedElement>(ImmutableArray<NamedElement>.Empty), new EquatableArray<XamlProblem>(problems.ToImmutable()));
        }

        private static XAttribute? XAttribute(XElement element, string localName)
        {
            return element.Attribute(XName.Get(localName, XamlNamespace)) ?? element.Attribute(XName.Get(localName, XamlNamespace2006));
        }

        /// <summary>Names inside a DataTemplate or ControlTemplate belong to the template's own name scope.</summary>
        private static bool InOtherNameScope(XElement element)
        {
            return element.Ancestors().Any(a => a.Name.LocalName == "DataTemplate" || a.Name.LocalName == "ControlTemplate");
        }

        private static bool IsClassName(string className)
        {
            var parts = className.Split('.');
            return parts.Length >= 1 && parts.All(p => SyntaxFacts.IsValidIdentifier(p) && SyntaxFacts.GetKeywordKind(p) == SyntaxKind.None);
        }

        /// <summary>x:FieldModifier as MAUI takes it, as C# accessibility; null when unknown.</summary>
        private static string? FieldModifier(string value)
        {
            switch (value.Trim().ToLowerInvariant())
            {
                case "private":
                    return "private";
                case "public":
                    return "public";
                case "protected":
                    return "protected";
                case "internal":
                case "notpublic":
                    return "internal";
                case "protected internal":
                case "protectedinternal":
                    return "protected internal";
                case "private protected":
                case "privateprotected":
                    return "private protected";
                default:
                    return null;
            }
        }

        private static int QualifiedLength(XElement element)
        {
            var prefix = element.GetPrefixOfNamespace(element.Name.Namespace);
            return element.Name.LocalName.Length + (string.IsNullOrEmpty(prefix) ? 0 : prefix!.Length + 1);
        }

        private static XamlLocation At(string path, SourceText? text, IXmlLineInfo info, int length)
        {
            return info.HasLineInfo() ? At(path, text, info.LineNumber, info.LinePosition, length) : At(path, text, 1, 1, 0);
        }

        /// <summary>A location from XML's 1-based line and column.</summary>
        private static XamlLocation At(string path, SourceText? text, int line, int column, int length)
        {
            var line0 = Math.Max(line - 1, 0);
            var column0 = Math.Max(column - 1, 0);
            var start = 0;
            if (text != null && text.Lines.Count > 0)
            {
                line0 = Math.Min(line0, text.Lines.Count - 1);
                var textLine = text.Lines[line0];
                column0 = Math.Min(column0, textLine.End - textLine.Start);
                start = textLine.Start + column0;
                length = Math.Max(0, Math.Min(length, text.Length - start));
            }
            else
            {
                length = 0;
            }
            return new XamlLocation(path, new TextSpan(start, length),
                new LinePositionSpan(new LinePosition(line0, column0), new LinePosition(line0, column0 + length)));
        }
    }
}
