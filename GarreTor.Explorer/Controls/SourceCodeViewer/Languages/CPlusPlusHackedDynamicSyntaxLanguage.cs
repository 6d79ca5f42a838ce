/*
 * Defines the "CPlusPlus" syntax language by loading a dynamic lexer from an embedded XML
 * resource. A token classifier factory built on MergableLexerClassifier is registered alongside
 * it.
 */
using System.IO;
using System.Reflection;
using ActiproSoftware.Text.Classification;
using ActiproSoftware.Text.Classification.Implementation;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Lexing.Implementation;

namespace GarreTor.Explorer.Controls.SourceCodeViewer.Languages
{
	public class CPlusPlusHackedDynamicSyntaxLanguage : SyntaxLanguage
	{
		public CPlusPlusHackedDynamicSyntaxLanguage() : base("CPlusPlus")
		{
			// Must match the embedded resource's full manifest name, or GetManifestResourceStream
			// returns null.
			string name = "GarreTor.Explorer.Controls.SourceCodeViewer.Languages.Lexers.ActiproSoftware.CPP.xml";
			using (Stream xmlStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
			{
				RegisterService<ILexer>(DynamicLexer.LoadFromXml(xmlStream, 0));
				RegisterService<ITokenClassifierFactory>(new TokenClassifierFactory(typeof(MergableLexerClassifier)));
			}
		}
	}
}
