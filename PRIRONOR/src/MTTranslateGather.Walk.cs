using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.NRefactory.CSharp;
using PRIRONOR.Util;

namespace PRIRONOR
{
	public partial class MTTranslateGather
	{
		/// <summary>
		/// Walks a parsed source file for the translatable texts of one kind:
		///   ENUMS    - [Description]/[LongDescription] texts of enum members, keyed as the enum
		///              strings are looked up (EnumUtil: namespace.Type.member, ":L" for the long one);
		///   MTPROP   - the display text of [MTProperty] attributes, keyed Type.Property;
		///   BALANCES - the string literals, collected for ProcessBalances.
		/// </summary>
		private void walktree(IEnumerable<AstNode> nodes, string Which, string fileName, string scope = null)
		{
			foreach (var node in nodes)
			{
				string inner = scope;
				switch (node)
				{
					case NamespaceDeclaration ns:
						inner = string.IsNullOrEmpty(scope) ? ns.Name : scope + "." + ns.Name;
						break;
					case TypeDeclaration type:
						inner = string.IsNullOrEmpty(scope) ? type.Name : scope + "." + type.Name;
						break;
					case EnumMemberDeclaration member when Which == "ENUMS":
						foreach (var attr in member.Attributes.SelectMany(X => X.Attributes))
						{
							string text = FirstString(attr);
							if (text == null) continue;
							string name = attr.Type.ToString();
							if (name == "Description" || name == "DescriptionAttribute")
								MTTranslate.Main.SetItem(MTTranslate.Prefix_Enums + scope + "." + member.Name, text, fileName);
							else if (name == "LongDescription" || name == "LongDescriptionAttribute")
								MTTranslate.Main.SetItem(MTTranslate.Prefix_Enums + scope + "." + member.Name + ":L", text, fileName);
						}
						break;
					case PropertyDeclaration prop when Which == "MTPROP":
						foreach (var attr in prop.Attributes.SelectMany(X => X.Attributes))
						{
							string name = attr.Type.ToString();
							if (name != "MTProperty" && name != "MTPropertyAttribute") continue;
							string text = FirstString(attr);
							if (text != null) MTTranslate.Main.SetItem(MTTranslate.Prefix_MTProperties + scope?.Split('.').Last() + "." + prop.Name, text, fileName);
						}
						break;
					case PrimitiveExpression literal when Which == "BALANCES":
						if (literal.Value is string s && !string.IsNullOrWhiteSpace(s)) Collected.Add(s);
						break;
				}
				walktree(node.Children, Which, fileName, inner);
			}
		}

		private static string FirstString(ICSharpCode.NRefactory.CSharp.Attribute attr)
		{
			return (attr.Arguments.FirstOrDefault() as PrimitiveExpression)?.Value as string;
		}
	}
}
