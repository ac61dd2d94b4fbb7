/*
 * Runs the built service in a separate mono-service process from a per-test copy of scseis.exe and
 * its two native libraries. Start writes the settings file and launches the process. MoveIn makes
 * file events, and ReadSetting and WaitForSetting read values back from the config the service
 * rewrites. Stop sends SIGTERM, and Dispose kills any process still running before it deletes
 * Root.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace SquashCompressionStorageEditionInputService.Tests
{
	/// <summary>
	/// Runs scseis.exe under mono-service as README starts it, from a temporary copy of the output
	/// folder whose settings name a temporary Path. The licence stand-in refuses every check, so
	/// each queued event shows only as one more licence check failure (LCF) in the settings.
	/// </summary>
	public class ServiceTests : IDisposable
	{
		#region Constructors and Destructors

		public ServiceTests()
		{
			this.Root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			this.Output = System.IO.Path.Combine(this.Root, "out");
			this.Watched = System.IO.Path.Combine(this.Root, "watched");
			Directory.CreateDirectory(this.Output);
			Directory.CreateDirectory(this.Watched);
		}

		public void Dispose()
		{
			// A test that fails before Stop leaves the process running, so it is killed before its
			// folder tree is deleted.
			if (this.Process != null && this.Process.HasExited == false)
			{
				this.Process.Kill();
			}
			Directory.Delete(this.Root, true);
		}

		#endregion

		#region Methods

		[Fact]
		public void ServiceStartsAndStopsOnSigterm()
		{
			this.Start("", "0", "0");

			Assert.False(this.Process.HasExited);
			Assert.True(this.Stop());
		}

		[Fact]
		public void OnlyImagesOutsideScAreChecked()
		{
			Directory.CreateDirectory(System.IO.Path.Combine(this.Watched, "sub"));
			Directory.CreateDirectory(System.IO.Path.Combine(this.Watched, "sc"));
			this.Start("", "0", "0");

			// Only sub/a.jpg and B.PNG should count, which shows that the extension match ignores
			// case. c.txt and scan.jpg.tmp have no image extension, and sc/d.jpg lies inside sc,
			// so LCF goes from 0 to 2.
			foreach (string name in new string[] { "sub/a.jpg", "B.PNG", "c.txt", "scan.jpg.tmp", "sc/d.jpg" })
			{
				this.MoveIn(name);
			}

			Assert.Equal("2", this.WaitForSetting("LCF", "2"));
			// The pause after reaching the target lets late events arrive, so any extra check
			// shows in the second read.
			Thread.Sleep(3000);
			Assert.Equal("2", this.ReadSetting("LCF"));
			Assert.True(this.Stop());
		}

		[Fact]
		public void ScIsSkippedWhenPathEndsInASeparator()
		{
			Directory.CreateDirectory(System.IO.Path.Combine(this.Watched, "sc"));
			// The Path setting now ends in a separator, and the sc exclusion must still match.
			this.Watched += System.IO.Path.DirectorySeparatorChar;
			this.Start("", "0", "0");

			this.MoveIn("sc/d.jpg");
			this.MoveIn("a.jpg");

			Assert.Equal("1", this.WaitForSetting("LCF", "1"));
			Thread.Sleep(3000);
			Assert.Equal("1", this.ReadSetting("LCF"));
			Assert.True(this.Stop());
		}

		[Fact]
		public void EachCheckRewritesTheSettingsFromTheLastOne()
		{
			// Starting from LCF 3, the two events give 4 and then 5. LCT must end above its
			// starting value of 5.
			this.Start("instance", "5", "3");

			this.MoveIn("a.jpg");
			Assert.Equal("4", this.WaitForSetting("LCF", "4"));
			this.MoveIn("b.tif");
			Assert.Equal("5", this.WaitForSetting("LCF", "5"));

			Assert.Equal("", this.ReadSetting("ProductKey"));
			Assert.Equal("instance", this.ReadSetting("InstanceKey"));
			Assert.True(UInt64.Parse(this.ReadSetting("LCT")) > 5);
			Assert.Equal(this.Watched, this.ReadSetting("Path"));
			Assert.True(this.Stop());
		}

		[Fact]
		public void UnparsableCheckTimeAndFailuresStartFromZero()
		{
			this.Start("", "x", "y");

			this.MoveIn("a.png");

			Assert.Equal("1", this.WaitForSetting("LCF", "1"));
			Assert.True(this.Stop());
		}

		/// <summary>
		/// A file written outside the watched folder and moved in gives a single event.
		/// </summary>
		private void MoveIn(string name)
		{
			string outside = System.IO.Path.Combine(this.Root, "outside");
			File.WriteAllText(outside, name);
			// The scratch file sits in Root, outside Watched. Each call can reuse its name because
			// the move leaves nothing behind.
			File.Move(outside, System.IO.Path.Combine(this.Watched, name));
		}

		/// <summary>
		/// Null while the service is rewriting the file.
		/// </summary>
		private string ReadSetting(string key)
		{
			try
			{
				XDocument document = XDocument.Load(System.IO.Path.Combine(this.Output, "scseis.exe.config"));
				// Load throws on a half-written file, and Single throws if the key is missing or
				// repeated. Both cases return null.
				return document.Descendants("add").Single(add => (string)add.Attribute("key") == key).Attribute("value").Value;
			}

			catch
			{
				return null;
			}
		}

		private void Start(string instanceKey, string lct, string lcf)
		{
			string built = System.IO.Path.GetDirectoryName(typeof(Main).Assembly.Location);
			foreach (string name in new string[] { "scseis.exe", "liblicense.so", "liboperations.so" })
			{
				File.Copy(System.IO.Path.Combine(built, name), System.IO.Path.Combine(this.Output, name));
			}

			new XElement("configuration", new XElement("appSettings",
				new XElement("add", new XAttribute("key", "ProductKey"), new XAttribute("value", "")),
				new XElement("add", new XAttribute("key", "InstanceKey"), new XAttribute("value", instanceKey)),
				new XElement("add", new XAttribute("key", "LCT"), new XAttribute("value", lct)),
				new XElement("add", new XAttribute("key", "LCF"), new XAttribute("value", lcf)),
				new XElement("add", new XAttribute("key", "Path"), new XAttribute("value", this.Watched))))
				.Save(System.IO.Path.Combine(this.Output, "scseis.exe.config"));

			// --no-daemon keeps the service in this process, so Process tracks it. -d sets the
			// working folder and -l the lock file, both inside Output.
			ProcessStartInfo startInfo = new ProcessStartInfo("mono-service", "--no-daemon -d:" + this.Output + " -l:" + this.Output + "/lock " + this.Output + "/scseis.exe");
			startInfo.UseShellExecute = false;
			this.Process = Process.Start(startInfo);
			// The fixed wait gives the service time to start watching before any file is moved in.
			Thread.Sleep(3000);
		}

		private bool Stop()
		{
			Process.Start("kill", "-TERM " + this.Process.Id).WaitForExit();
			// Returns false if the process is still running ten seconds after the signal.
			return this.Process.WaitForExit(10000);
		}

		private string WaitForSetting(string key, string expected)
		{
			string value = this.ReadSetting(key);
			// Polls at most 100 more times, 200 ms apart, which is about 20 seconds. It returns
			// the last value read, which may be null, so the assert shows what was seen.
			for (int i = 0; i < 100 && value != expected; ++i)
			{
				Thread.Sleep(200);
				value = this.ReadSetting(key);
			}

			return value;
		}

		#endregion

		#region Properties

		private string Output { get; set; }

		private Process Process { get; set; }

		private string Root { get; set; }

		private string Watched { get; set; }

		#endregion
	}
}
