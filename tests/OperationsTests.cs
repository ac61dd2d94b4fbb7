/*
 * Drives the native operations directly, through reflection on Main's private nested
 * OperationsWrapper. Each test gets a fresh temporary watched folder with a sub folder and a
 * native instance created on it. It calls Write64 or Delete64 with a path encoded by Main's
 * GetBytesForString, then checks the mirrored file under the folder's sc subfolder. Dispose
 * destroys the instance before it deletes the folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using Xunit;

namespace SquashCompressionStorageEditionInputService.Tests
{
	/// <summary>
	/// Calls the native operations as DoWork does once the licence is valid: through
	/// OperationsWrapper's own imports and Main.GetBytesForString. The licence stand-in always
	/// refuses, so these begin behind the licence check.
	/// </summary>
	public class OperationsTests : IDisposable
	{
		#region Constructors and Destructors

		public OperationsTests()
		{
			this.Watched = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(System.IO.Path.Combine(this.Watched, "sub"));
			// Call looks up static methods on this type by name, so a renamed import fails only at
			// run time.
			this.Wrapper = typeof(Main).GetNestedType("OperationsWrapper", BindingFlags.NonPublic);
			this.Instance = (IntPtr)this.Call("Create64", this.GetBytesForString(this.Watched), -1);
		}

		public void Dispose()
		{
			this.Call("Destroy64", this.Instance);
			Directory.Delete(this.Watched, true);
		}

		#endregion

		#region Methods

		[Fact]
		public void CreatedImageGetsCompressedCopyUnderSc()
		{
			byte[] image = new byte[100000];
			new Random(1).NextBytes(image);
			File.WriteAllBytes(System.IO.Path.Combine(this.Watched, "sub", "a.png"), image);

			object disk = Enum.Parse(this.Wrapper.GetNestedType("enmWriteDestination"), "Disk");
			this.Call("Write64", this.Instance, this.GetBytesForString(System.IO.Path.Combine(this.Watched, "sub", "a.png")), disk);

			MemoryStream copy = new MemoryStream();
			// The copy must sit at the same relative path under sc, and its gzip content must
			// decompress to exactly the original bytes.
			using (GZipStream gZipStream = new GZipStream(File.OpenRead(System.IO.Path.Combine(this.Watched, "sc", "sub", "a.png")), CompressionMode.Decompress))
			{
				gZipStream.CopyTo(copy);
			}
			Assert.Equal(image, copy.ToArray());
		}

		[Fact]
		public void DeletedImageHasItsCopyRemoved()
		{
			// The sc copy is made by hand, and the source a.png never exists. This checks only
			// that Delete64 maps the source path to its sc path and removes that file.
			Directory.CreateDirectory(System.IO.Path.Combine(this.Watched, "sc", "sub"));
			File.WriteAllText(System.IO.Path.Combine(this.Watched, "sc", "sub", "a.png"), "copy");

			this.Call("Delete64", this.Instance, this.GetBytesForString(System.IO.Path.Combine(this.Watched, "sub", "a.png")));

			Assert.False(File.Exists(System.IO.Path.Combine(this.Watched, "sc", "sub", "a.png")));
		}

		private object Call(string name, params object[] arguments)
		{
			return this.Wrapper.GetMethod(name).Invoke(null, arguments);
		}

		private byte[] GetBytesForString(string value)
		{
			MethodInfo getBytesForString = typeof(Main).GetMethod("GetBytesForString", BindingFlags.NonPublic | BindingFlags.Instance);
			// GetBytesForString is an instance method, so each conversion makes a new Main.
			return (byte[])getBytesForString.Invoke(new Main(), new object[] { value });
		}

		#endregion

		#region Properties

		private IntPtr Instance { get; set; }

		private string Watched { get; set; }

		private Type Wrapper { get; set; }

		#endregion
	}
}
