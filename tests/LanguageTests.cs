/*
 * Checks the Language string table against the Languages folder in bin, inside the test process
 * itself: the first test selects en-US and reads two keys back, and the second asks for a culture
 * that has no table there.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DemoUI;
using Xunit;

namespace Tests
{
	public class LanguageTests
	{
		private static string Languages { get { return Path.Combine(Child.Bin, "Languages"); } }

		[Fact]
		public void ShippedStringTableAnswersInEnglish()
		{
			Language language = new Language();
			language.initSTHandle(Languages, "Client Backup and Recovery", "txt");
			Assert.Contains("en-US", language.getAvailableLanguages());
			Assert.True(language.setLanguage("en-US"));
			Assert.Equal("Warning", language.getValue("Warning"));
			Assert.Equal("Cannot connect to the {0} service.", language.getValue("NoConnMsg"));
			language.release();
		}

		[Fact]
		public void UnknownLanguageIsRefused()
		{
			Language language = new Language();
			language.initSTHandle(Languages, "Client Backup and Recovery", "txt");
			Assert.False(language.setLanguage("xx-XX"));
			Assert.False(language.IsSupport);
			// After a refused culture, lookups answer with an empty string, and a Language never
			// given a folder lists no languages.
			Assert.Equal("", language.getValue("Warning"));
			Assert.Empty(new Language().getAvailableLanguages());
		}
	}
}
