/*
 * Tests LoadingConfig inside the test process against a copy of resource.xml taken from src/DemoUI
 * beside bin, not bin's own copy. xUnit builds a new instance for each Fact, so each test gets a
 * fresh temporary folder from the constructor, and Dispose deletes it. The node helper reads a
 * child of root back from disk to check what a setter wrote.
 */
using System;
using System.IO;
using System.Xml;
using DemoUI;
using Xunit;

namespace Tests
{
	public class LoadingConfigTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "config-" + Guid.NewGuid().ToString("N"));

		public LoadingConfigTests()
		{
			Directory.CreateDirectory(dir);
			File.Copy(Path.Combine(Child.Bin, "..", "src", "DemoUI", "resource.xml"), Path.Combine(dir, "resource.xml"));
		}

		public void Dispose() { Directory.Delete(dir, true); }

		private string node(string name)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(dir, "resource.xml"));
			XmlNode found = doc["root"][name];
			// Null marks an absent element, so a test can tell a missing node apart from an empty
			// one.
			return found == null ? null : found.InnerText;
		}

		[Fact]
		public void ShippedResourceLoads()
		{
			LoadingConfig config = new LoadingConfig();
			config.loadConfig(dir);
			Assert.Equal("Client Backup and Recovery", config.ProductName);
			Assert.Equal("en-US", config.SaveLanguage);
			Assert.True(config.IsFirstLaunch);
			Assert.True(config.MultiLanguage);
			Assert.Equal("ExpressNotify.exe", config.ManagementAgentName);
			Assert.Equal("", config.ProductLink);
		}

		[Fact]
		public void DisableMultiLangFixesTheLanguage()
		{
			string path = Path.Combine(dir, "resource.xml");
			// The element is spliced in just before the closing root tag with a plain string
			// replace.
			File.WriteAllText(path, File.ReadAllText(path).Replace("</root>", "<DisableMultiLang lang=\"de-DE\" /></root>"));
			LoadingConfig config = new LoadingConfig();
			config.loadConfig(dir);
			Assert.False(config.MultiLanguage);
			Assert.Equal("de-DE", config.SaveLanguage);
		}

		[Fact]
		public void FirstLaunchIsTurnedOffAndHostNameKept()
		{
			LoadingConfig config = new LoadingConfig();
			config.clearFirstLaunch(dir);
			Assert.Equal("false", node("FirstLaunch"));
			config.setHostName("host-a", dir, "HostName");
			Assert.Equal("host-a", node("HostName"));
			// node reads only the first HostName child of root, so this check shows that the
			// second call replaced the value in that element.
			config.setHostName("host-b", dir, "HostName");
			Assert.Equal("host-b", node("HostName"));
			config.loadConfig(dir);
			Assert.False(config.IsFirstLaunch);
			Assert.Equal("host-b", config.HostName);
		}

		[Fact]
		public void PXEConfigRoundTrip()
		{
			LoadingConfig config = new LoadingConfig();
			config.loadPXEXmlFile(dir);
			Assert.Null(config.SystemMirrorDiskID);
			config.createPXEconfigFile("StorageServer1:100", dir, "SystemMirrorID");
			config.loadPXEXmlFile(dir);
			Assert.Equal("StorageServer1:100", config.SystemMirrorDiskID);
		}

		[Fact]
		public void PXESupportFollowsTheOSVersion()
		{
			LoadingConfig config = new LoadingConfig();
			config.checkOSForPXE();
			Assert.True(config.SupportPXEOS);
			Environment.SetEnvironmentVariable("DSSTUB_OS_MAJOR", "6");
			config.checkOSForPXE();
			// The variable is cleared before the assert, so a failing check does not leave it set
			// for later tests in this process.
			Environment.SetEnvironmentVariable("DSSTUB_OS_MAJOR", null);
			Assert.False(config.SupportPXEOS);
		}
	}
}
