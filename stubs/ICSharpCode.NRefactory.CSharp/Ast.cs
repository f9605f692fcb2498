// Stand-in for ICSharpCode.NRefactory.CSharp, which no registry here serves; it hands on to Roslyn's parser.
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace ICSharpCode.NRefactory.CSharp
{
    /// <summary>A node of the syntax tree and its child nodes.</summary>
    public class AstNode
    {
        internal readonly List<AstNode> children = new List<AstNode>();
        internal string text = "";

        public IEnumerable<AstNode> Children => children;

        public override string ToString() => text;
    }

    /// <summary>A parsed file.</summary>
    public class SyntaxTree : AstNode
    {
    }

    /// <summary>A type name as written.</summary>
    public class AstType : AstNode
    {
    }

    public class NamespaceDeclaration : AstNode
    {
        public string Name { get; internal set; } = "";
    }

    public class TypeDeclaration : AstNode
    {
        public string Name { get; internal set; } = "";
    }

    public abstract class EntityDeclaration : AstNode
    {
        public string Name { get; internal set; } = "";
        public IEnumerable<AttributeSection> Attributes => children.OfType<AttributeSection>();
    }

    public class EnumMemberDeclaration : EntityDeclaration
    {
    }

    public class PropertyDeclaration : EntityDeclaration
    {
    }

    /// <summary>One [ ... ] list of attributes.</summary>
    public class AttributeSection : AstNode
    {
        public IEnumerable<Attribute> Attributes => children.OfType<Attribute>();
    }

    public class Attribute : AstNode
    {
        public AstType Type { get; internal set; } = new AstType();
        public IEnumerable<AstNode> Arguments => children.Where(c => !(c is AstType));
    }

    /// <summary>A literal; Value is the literal's value (a string for a string literal).</summary>
    public class PrimitiveExpression : AstNode
    {
        public object Value { get; internal set; }
    }

    /// <summary>Parses C# source text into a SyntaxTree (through Roslyn).</summary>
    public class CSharpParser
    {
        public SyntaxTree Parse(string program)
        {
            var tree = CSharpSyntaxTree.ParseText(program ?? "");
            var root = new SyntaxTree();
            foreach (SyntaxNode n in tree.GetRoot().ChildNodes()) root.children.Add(Convert(n));
            return root;
        }

        static AstNode Convert(SyntaxNode n)
        {
            AstNode node;
            switch (n)
            {
                case BaseNamespaceDeclarationSyntax ns: node = new NamespaceDeclaration { Name = ns.Name.ToString() }; break;
                case BaseTypeDeclarationSyntax t: node = new TypeDeclaration { Name = t.Identifier.Text }; break;
                case EnumMemberDeclarationSyntax em: node = new EnumMemberDeclaration { Name = em.Identifier.Text }; break;
                case PropertyDeclarationSyntax p: node = new PropertyDeclaration { Name = p.Identifier.Text }; break;
                case AttributeListSyntax _: node = new AttributeSection(); break;
                case AttributeSyntax a:
                    var attr = new Attribute();
                    attr.Type.text = a.Name.ToString();
                    attr.children.Add(attr.Type);
                    if (a.ArgumentList != null)
                        foreach (AttributeArgumentSyntax arg in a.ArgumentList.Arguments) attr.children.Add(Convert(arg.Expression));
                    attr.text = a.ToString();
                    return attr;
                case LiteralExpressionSyntax lit: node = new PrimitiveExpression { Value = lit.Token.Value }; break;
                // Every other construct becomes a bare AstNode with only its text and children,
                // whereas NRefactory gives methods, fields, statements, expressions and the rest
                // their own node classes and properties.
                default: node = new AstNode(); break;
            }
            node.text = n.ToString();
            foreach (SyntaxNode c in n.ChildNodes())
            {
                // the name parts of namespaces are no children of interest
                if (n is BaseNamespaceDeclarationSyntax bn && c == bn.Name) continue;
                node.children.Add(Convert(c));
            }
            return node;
        }
    }
}
