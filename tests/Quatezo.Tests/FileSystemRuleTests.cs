/*
 * Tests the rules the file-system jobs depend on, using the temporary Root folder and the Src and
 * Dst disk instances from FileSystemFolder. Each test writes files, makes one library call and
 * then checks the files, the transfer statistics or the exception status that results. The cases
 * cover name masks, comparer outcomes, each conflict action, a missing source, a Cancel raised
 * from a progress handler, and how Begin/End pairs report errors. Write stamps every file with a
 * fixed time unless given another, so a test controls every time a comparer could see.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Quatezo.IO;
using Xunit;

namespace Quatezo.Tests
{
	// The rules the file-system jobs rest on: masks, comparer results, conflict actions, async errors.
	public class FileSystemRuleTests : FileSystemFolder
	{
		/// <summary>
		/// Builds a file info for a name under Root from a given length and a January 1 write time
		/// in the given year. Each comparer case can then differ in just the property it tests.
		/// </summary>
		private IFileInfo Info(string name, long length = 0, int year = 2020) => Src.CreateFileInfo(P(name), FileAttributes.Normal, length, new DateTime(year, 1, 1));

		/// <summary>
		/// The cases pin down the mask rules. '?' stands for exactly one character, so ac.txt
		/// fails. Case is ignored by default. '.' and characters such as '+' and '(' are literal.
		/// "*.*" matches a name with no dot. ';' and '|' separate alternative masks.
		/// </summary>
		[Theory]
		[InlineData("*.*", "readme", true)]
		[InlineData("a?c.txt", "abc.txt", true)]
		[InlineData("a?c.txt", "ac.txt", false)]
		[InlineData("*.TXT", "x.txt", true)]
		[InlineData("a.b", "axb", false)]
		[InlineData("a+b(1).txt", "a+b(1).txt", true)]
		[InlineData("*.png;*.jpg", "x.jpg", true)]
		[InlineData("*.png|x.*", "x.gif", true)]
		[InlineData("*.png,*.jpg", "x.gif", false)]
		public void NameMasks(string mask, string name, bool matches)
		{
			Assert.Equal(matches, new NameSearchCondition(mask).Matches(Info(name)));
		}

		[Fact]
		public void MaskErrorsAndCase()
		{
			// With false as the second argument, *.TXT no longer matches x.txt, so that argument
			// turns off the case-insensitive default.
			Assert.False(new NameSearchCondition("*.TXT", false).Matches(Info("x.txt")));
			Assert.False(new NameSearchCondition(":*.TXT").Matches(Info("x.txt")));
			// A mask that holds a folder separator, or only blanks, is rejected when the condition
			// is built, not when it is used.
			Assert.Throws<ArgumentException>(() => new NameSearchCondition("dir/*.txt"));
			Assert.Throws<ArgumentException>(() => new NameSearchCondition("  "));
			Write("d/a.txt", "");
			Write("d/b.TXT", "");
			// The cast exposes Filter, which returns names. OrderBy makes the check independent of
			// listing order.
			var list = (DiskFileInfoCollection) Src.ListDirectory(P("d"));
			Assert.Equal(new[] { "a.txt", "b.TXT" }, list.Filter("*.txt").OrderBy(n => n));
			// Passing true to Filter makes it case-sensitive, so b.TXT drops out.
			Assert.Equal(new[] { "a.txt" }, list.Filter("*.txt", true));
			Assert.Throws<ArgumentException>(() => list.Filter("d/*.txt"));
			// Every reflection handle the Begin/End forms use finds its overload.
			Assert.Equal("", typeof(FileSystem).GetMethod("ValidateMethods", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null));
		}

		[Fact]
		public void ComparerResults()
		{
			Assert.Equal(FileComparisonResult.Equal, FileSystem.FileSizeComparer.Compare(Info("d", 5), Info("s", 5)));
			Assert.Equal(FileComparisonResult.NotEqual, FileSystem.FileSizeComparer.Compare(Info("d", 4), Info("s", 5)));
			// The first argument is the destination and the second the source. A shorter
			// destination (4 of 5) is Resumable, and a longer one (6) is NotEqual.
			Assert.Equal(FileComparisonResult.Resumable, FileSystem.FileSizeComparerWithResumabilityCheck.Compare(Info("d", 4), Info("s", 5)));
			Assert.Equal(FileComparisonResult.NotEqual, FileSystem.FileSizeComparerWithResumabilityCheck.Compare(Info("d", 6), Info("s", 5)));
			Assert.Equal(FileComparisonResult.Equal, FileSystem.FileNameComparer.Compare(Info("A.txt"), Info("a.txt")));
			Assert.Equal(FileComparisonResult.NotEqual, FileSystem.FileNameComparerCaseSensitive.Compare(Info("A.txt"), Info("a.txt")));
			Assert.Equal(FileComparisonResult.NotEqual, FileSystem.FileLastWriteTimeComparer.Compare(Info("a", 0, 2020), Info("a", 0, 2021)));

			// Writes a real file, because the content comparers read the bytes and not just the
			// stored properties.
			IFileInfo File(string name, string text) => Src.GetFileInfo(Write(name, text));
			var source = File("s.txt", "0123456789");
			Assert.Equal(FileComparisonResult.Equal, FileSystem.FileContentComparer.Compare(File("same.txt", "0123456789"), source));
			Assert.Equal(FileComparisonResult.NotEqual, FileSystem.FileContentComparer.Compare(File("other.txt", "0123X56789"), source));
			Assert.Equal(FileComparisonResult.NotEqual, FileSystem.FileContentComparer.Compare(File("prefix.txt", "0123"), source));
			// A true prefix of the source is NotEqual to the plain content comparer but Resumable
			// with the check. A wrong byte within the destination's length (01X3) makes it
			// NotEqual either way.
			Assert.Equal(FileComparisonResult.Resumable, FileSystem.FileContentComparerWithResumabilityCheck.Compare(File("prefix.txt", "0123"), source));
			Assert.Equal(FileComparisonResult.NotEqual, FileSystem.FileContentComparerWithResumabilityCheck.Compare(File("wrong.txt", "01X3"), source));

			// Synchronize acts on Resumable by appending the rest.
			Write("src/f.txt", "0123456789");
			Write("dst/f.txt", "01X3");
			// The size-based check sees 4 against 10 bytes and reports Resumable without reading
			// any content. Synchronize then appends source bytes 4 to 9, giving "01X3" + "456789",
			// and the wrong X stays.
			FileSystem.Synchronize(Src, Dst, P("src"), P("dst"), true, new SyncOptions { Comparer = FileSystem.FileSizeComparerWithResumabilityCheck });
			Assert.Equal("01X3456789", Read("dst/f.txt"));
		}

		[Theory]
		[InlineData(FileExistsResolveAction.SkipAll, "01XX", 2020, "01XX")]
		[InlineData(FileExistsResolveAction.OverwriteAll, "01XX", 2022, "0123456789")]
		[InlineData(FileExistsResolveAction.OverwriteOlderFiles, "01XX", 2020, "0123456789")]
		[InlineData(FileExistsResolveAction.OverwriteOlderFiles, "01XX", 2022, "01XX")]
		[InlineData(FileExistsResolveAction.OverwriteFilesWithDifferentSizes, "01XX", 2020, "0123456789")]
		[InlineData(FileExistsResolveAction.OverwriteFilesWithDifferentSizes, "ABCDEFGHIJ", 2020, "ABCDEFGHIJ")]
		[InlineData(FileExistsResolveAction.ResumeFileTransfer, "01XX", 2020, "01XX456789")]
		[InlineData(FileExistsResolveAction.CustomCompare, "ABCDEFGHIJ", 2020, "ABCDEFGHIJ")]
		[InlineData(FileExistsResolveAction.CustomCompare, "01XX", 2020, "0123456789")]
		public void ConflictActions(FileExistsResolveAction action, string existing, int year, string result)
		{
			Write("src/f.txt", "0123456789", new DateTime(2021, 1, 1));
			Write("dst/f.txt", existing, new DateTime(year, 1, 1));
			// The source holds ten bytes dated 2021. OverwriteOlderFiles replaces the 2020 copy
			// but keeps the 2022 one. CustomCompare and OverwriteFilesWithDifferentSizes keep the
			// ten-byte ABCDEFGHIJ and replace the four-byte 01XX. ResumeFileTransfer appends
			// "456789" to 01XX.
			var options = new TransferOptions((SearchCondition) null, action, false) { Comparer = FileSystem.FileSizeComparer };
			FileSystem.TransferFiles(Src, P("src"), null, Dst, P("dst"), options);
			Assert.Equal(result, Read("dst/f.txt"));
			// A case whose result equals the existing content must count as exactly one skipped
			// file, and every other case as none.
			Assert.Equal(result == existing ? 1 : 0, Src.LastTransferStatistics.FilesSkipped);
		}

		// A missing source leaves the destination alone: an existing file keeps its content, a new one is not made.
		[Fact]
		public void CopyToWithAMissingSourceLeavesTheDestinationAlone()
		{
			string old = Write("dst/old.txt", "old");
			// The copy fails with FileNotFoundException before it touches the destination, so
			// "old" survives.
			Assert.Throws<FileNotFoundException>(() => Src.CopyTo(P("missing.txt"), Dst, old));
			Assert.Equal("old", Read("dst/old.txt"));
			Assert.Throws<FileNotFoundException>(() => Src.CopyTo(P("missing.txt"), Dst, P("dst", "new.txt")));
			Assert.False(File.Exists(P("dst", "new.txt")));
		}

		// The source drives a copy: its handlers see the rising Downloading blocks, and a Cancel from them stops a
		// synchronization in the middle of the file.
		[Fact]
		public void ACopysSourceRaisesItsBlocksAndACancelFromThemStopsIt()
		{
			// 600000 bytes is enough for the copy to raise at least two Downloading events before
			// it ends.
			Write("src/big.bin", new string('x', 600000));
			Directory.CreateDirectory(P("dst"));
			var blocks = new System.Collections.Generic.List<long>();
			// Records the bytes done at each Downloading event and cancels at the second one.
			Src.Progress += (s, e) => { if (e.State == TransferState.Downloading) { blocks.Add(e.BytesTransferred); if (blocks.Count == 2) Src.Cancel(); } };
			// The cancel surfaces at EndSynchronize, not inside the handler.
			var ex = Assert.Throws<FileOperationException>(() => Src.EndSynchronize(Src.BeginSynchronize(Dst, P("src"), P("dst"), true, new SyncOptions())));
			Assert.Equal(FileOperationExceptionStatus.OperationCancelled, ex.Status);
			// Exactly two blocks means no further Downloading event follows the Cancel.
			Assert.Equal(2, blocks.Count);
			Assert.True(blocks[0] > 0 && blocks[1] > blocks[0]);
			// The partial destination holds at least the second block's count and less than the
			// whole file.
			Assert.InRange(new FileInfo(P("dst", "big.bin")).Length, blocks[1], 599999);
		}

		[Fact]
		public void ConfirmWithoutAnswerCancelsAndAsyncErrorsSurfaceAtEnd()
		{
			Write("src/f.txt", "new");
			Write("dst/f.txt", "old");
			// With Confirm and no TransferConfirm handler, the existing file ends the transfer
			// with status FileAlreadyExists.
			var ex = Assert.Throws<FileOperationException>(() => FileSystem.TransferFiles(Src, P("src"), null, Dst, P("dst"), new TransferOptions((SearchCondition) null, FileExistsResolveAction.Confirm, false)));
			Assert.Equal(FileOperationExceptionStatus.FileAlreadyExists, ex.Status);

			// Begin does not throw for a missing file. The failure waits for End, which wraps the
			// FileNotFoundException as AsyncCallError.
			IAsyncResult missing = Src.BeginGetFileLength(P("missing.txt"));
			ex = Assert.Throws<FileOperationException>(() => Src.EndGetFileLength(missing));
			Assert.Equal(FileOperationExceptionStatus.AsyncCallError, ex.Status);
			Assert.IsType<FileNotFoundException>(ex.InnerException);
			// A result can be ended only once, so a second End throws InvalidOperationException.
			Assert.Throws<InvalidOperationException>(() => Src.EndGetFileLength(missing));

			IAsyncResult length = Src.BeginGetFileLength(P("src", "f.txt"));
			// Ending the result as a different operation, or on a different instance, throws
			// ArgumentException without using the result up. The matching End still returns the
			// three bytes of "new".
			Assert.Throws<ArgumentException>(() => Src.EndFileExists(length));
			Assert.Throws<ArgumentException>(() => Dst.EndGetFileLength(length));
			Assert.Equal(3, Src.EndGetFileLength(length));
		}
	}
}
