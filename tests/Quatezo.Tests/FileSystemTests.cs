/*
 * FileSystemFolder gives each test a fresh folder under the temp folder, the two DiskFileSystem
 * instances Src and Dst, and helpers that build paths, write and read files, build a sample tree
 * and list a tree in sorted order. FileSystemTests uses them to run the engine's copy, transfer,
 * move, synchronize, delete, list and Begin/End jobs. Each test checks the resulting tree, the
 * progress and confirm events, and the transfer statistics. xUnit creates a new instance for every
 * test, so every test gets its own Root, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Quatezo.IO;
using Xunit;

namespace Quatezo.Tests
{
	// A folder under the temp folder and two DiskFileSystem instances, for the file-system tests.
	public abstract class FileSystemFolder : IDisposable
	{
		/// <summary>
		/// The Guid makes the folder unique per instance, so tests never see each other's files.
		/// </summary>
		protected readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fs-" + Guid.NewGuid().ToString("N"))).FullName;
		protected readonly DiskFileSystem Src = new DiskFileSystem(), Dst = new DiskFileSystem();

		/// <summary>
		/// Deletes the folder recursively, including anything a failed test left behind.
		/// </summary>
		public void Dispose() => Directory.Delete(Root, true);

		/// <summary>
		/// Joins Root and the parts in order. For example, P("dst", "new.txt") gives
		/// Root/dst/new.txt.
		/// </summary>
		protected string P(params string[] parts) => Path.Combine(new[] { Root }.Concat(parts).ToArray());

		/// <summary>
		/// Creates any missing parent folders and returns the full path. The write time defaults to
		/// January 1, 2020, so time comparers and time conditions see only the dates a test
		/// chooses.
		/// </summary>
		protected string Write(string path, string text, DateTime? time = null)
		{
			path = P(path);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			File.SetLastWriteTime(path, time ?? new DateTime(2020, 1, 1));
			return path;
		}

		protected string Read(string path) => File.ReadAllText(P(path));

		/// <summary>
		/// Builds four files totalling 5 + 300000 + 5 + 5 = 300015 bytes, two levels of subfolders
		/// and an empty folder. The large b.bin gives cancel tests a file to stop in the middle of.
		/// </summary>
		protected void MakeTree()
		{
			Write("src/a.txt", "alpha");
			Write("src/b.bin", new string('b', 300000));
			Write("src/sub/c.txt", "gamma");
			Write("src/sub/deep/d.txt", "delta");
			Directory.CreateDirectory(P("src", "empty"));
		}

		/// <summary>
		/// Lists every file and folder under dir, trimmed to paths relative to dir (for example
		/// "/sub/c.txt") and sorted. Two trees can then be compared with Assert.Equal whatever
		/// order the disk lists them in.
		/// </summary>
		internal static string[] Tree(string dir) => Directory.GetFileSystemEntries(dir, "*", SearchOption.AllDirectories).Select(f => f.Substring(dir.Length)).OrderBy(f => f).ToArray();
	}

	// The file-system engine's jobs, run between two DiskFileSystem instances on folders made under the temp folder.
	public class FileSystemTests : FileSystemFolder
	{
		[Fact]
		public void ReadmeExampleCopiesTransfersAndSynchronizes()
		{
			string root = Root;
			Directory.CreateDirectory(Path.Combine(root, "docs", "sub"));
			File.WriteAllText(Path.Combine(root, "docs", "a.txt"), "alpha");
			File.WriteAllText(Path.Combine(root, "docs", "sub", "b.txt"), "beta");

			// README: File-system engine
			var disk = new DiskFileSystem();
			var backup = new DiskFileSystem();
			disk.Progress += (s, e) => { if (e.State == TransferState.FileDownloaded) Console.WriteLine("copied " + e.SourcePath); };
			disk.CopyTo(Path.Combine(root, "docs", "a.txt"), backup, Path.Combine(root, "a-copy.txt"));
			// A null file list transfers the whole docs folder. The last two arguments are the
			// same ones the threaded test below uses, here with 2.
			FileSystem.TransferFiles(disk, Path.Combine(root, "docs"), (IFileInfo[]) null, backup, Path.Combine(root, "backup"), new TransferOptions(), 2, true);
			File.WriteAllText(Path.Combine(root, "docs", "new.txt"), "gamma");
			File.Delete(Path.Combine(root, "docs", "a.txt"));
			// With docs as master, the backup gains new.txt and loses a.txt, which leaves the tree
			// checked below.
			FileSystem.Synchronize(disk, backup, Path.Combine(root, "docs"), Path.Combine(root, "backup"), true, new SyncOptions());
			Console.WriteLine(string.Join(", ", Directory.GetFiles(Path.Combine(root, "backup"), "*", SearchOption.AllDirectories)));
			// end of README example

			Assert.Equal("alpha", Read("a-copy.txt"));
			Assert.Equal(new[] { "/new.txt", "/sub", "/sub/b.txt" }, Tree(P("backup")));
		}

		[Fact]
		public void CopyToAndCopyFromCopyOneFileWithProgress()
		{
			string source = Write("one.bin", new string('x', 200000));
			var srcEvents = new List<FileSystemProgressEventArgs>();
			var dstEvents = new List<FileSystemProgressEventArgs>();
			Src.Progress += (s, e) => srcEvents.Add(e);
			Dst.Progress += (s, e) => dstEvents.Add(e);

			// CopyTo returns the number of bytes copied.
			Assert.Equal(200000, Src.CopyTo(source, Dst, P("to.bin")));
			Assert.Equal(File.ReadAllText(source), Read("to.bin"));
			Assert.Equal(TransferState.StartDownloadFile, srcEvents.First().State);
			Assert.Equal(TransferState.FileDownloaded, srcEvents.Last().State);
			var blocks = srcEvents.Where(e => e.State == TransferState.Downloading).ToList();
			Assert.True(blocks.Count > 1);
			// Length in every Downloading event is the whole file size, not the block size.
			// BytesTransferred rises until it reaches that size.
			Assert.All(blocks, e => Assert.Equal(200000, e.Length));
			Assert.Equal(200000, blocks.Last().BytesTransferred);
			Assert.True(blocks[0].Percentage < 100);
			// Distinct keeps first-seen order, so the destination must raise its upload events in
			// exactly this order.
			Assert.Equal(new[] { TransferState.StartUploadFile, TransferState.Uploading, TransferState.FileUploaded }, dstEvents.Select(e => e.State).Distinct().ToArray());

			dstEvents.Clear();
			// CopyFrom is called on the destination with the source instance, and gives the same
			// copy and count.
			Assert.Equal(200000, Dst.CopyFrom(Src, source, P("from.bin")));
			Assert.Equal(File.ReadAllText(source), Read("from.bin"));
			Assert.Contains(dstEvents, e => e.State == TransferState.Uploading && e.BytesTransferred == 200000);

			// A handler that skips the file at the start event stops the copy.
			Src.Progress += (s, e) => e.Skip = e.State == TransferState.StartDownloadFile;
			// A skip at the start event makes CopyTo return -1 and create no file.
			Assert.Equal(-1, Src.CopyTo(source, Dst, P("skipped.bin")));
			Assert.False(File.Exists(P("skipped.bin")));
		}

		[Theory]
		[InlineData(0)]
		[InlineData(3)]
		public void TransferFilesCopiesATreeOnOneOrSeveralThreads(int threads)
		{
			MakeTree();
			var options = new TransferOptions();
			// 0 and 3 are the thread counts from the theory data. The totals must be the same
			// either way.
			FileSystem.TransferFiles(Src, P("src"), (IFileInfo[]) null, Dst, P("dst"), options, threads, true);

			Assert.Equal(Tree(P("src")), Tree(P("dst")));
			Assert.Equal(Read("src/b.bin"), Read("dst/b.bin"));
			Assert.Equal("delta", Read("dst/sub/deep/d.txt"));
			Assert.Equal(4, Src.LastTransferStatistics.TotalFiles);
			Assert.Equal(300015, Src.LastTransferStatistics.TotalBytes);
			// FilesTransferred is checked only on the single-thread run.
			if (threads == 0)
				Assert.Equal(4, Src.LastTransferStatistics.FilesTransferred);
		}

		[Fact]
		public void TransferFilesMovesATreeBetweenAndWithinFileSystems()
		{
			MakeTree();
			// CreateEmptyDirectories carries the empty folder over. Only files are required to be
			// gone from src, so its folders may remain.
			var options = new TransferOptions { MoveFiles = true, CreateEmptyDirectories = true };
			FileSystem.TransferFiles(Src, P("src"), null, Dst, P("dst"), options);
			Assert.Equal(new[] { "/a.txt", "/b.bin", "/empty", "/sub", "/sub/c.txt", "/sub/deep", "/sub/deep/d.txt" }, Tree(P("dst")));
			Assert.Empty(Directory.GetFiles(P("src"), "*", SearchOption.AllDirectories));

			// Within one file system a move is a rename.
			var renamed = new List<string>();
			// A move within one instance raises ItemMoved. Seeing "sub" among the names shows a
			// whole folder moved as one item.
			Dst.Progress += (s, e) => { if (e.State == TransferState.ItemMoved) renamed.Add(Path.GetFileName(e.SourcePath)); };
			FileSystem.TransferFiles(Dst, P("dst"), null, Dst, P("moved"), new TransferOptions { MoveFiles = true });
			Assert.Equal("delta", Read("moved/sub/deep/d.txt"));
			Assert.False(File.Exists(P("dst", "a.txt")));
			Assert.Contains("sub", renamed);
		}

		// One instance on both sides: the destination folder is made, and the instance leaves its loop, so an idle
		// Cancel is ignored afterwards and a cancelled synchronization leaves it idle.
		[Fact]
		public void OneInstanceOnBothSidesTransfersSynchronizesAndLeavesItsLoop()
		{
			MakeTree();
			FileSystem.TransferFiles(Src, P("src"), null, Src, P("copy"), new TransferOptions());
			Assert.Equal(Tree(P("src")), Tree(P("copy")));
			Write("src/more/m.txt", "more");
			Src.Synchronize(Src, P("src"), P("copy"), true, new SyncOptions());
			Assert.Equal("more", Read("copy/more/m.txt"));

			// A Cancel while idle is ignored, so the copy that follows still returns 5 bytes.
			Src.Cancel();
			Assert.Equal(5, Src.CopyTo(P("src", "a.txt"), Src, P("a-copy.txt")));
			Write("src/last/l.txt", "last");
			// Cancels at the first file start during the sync that has to copy last/l.txt.
			Src.Progress += (s, e) => { if (e.State == TransferState.StartDownloadFile) Src.Cancel(); };
			Assert.Throws<FileOperationException>(() => Src.Synchronize(Src, P("src"), P("copy"), true, new SyncOptions()));
			// The cancelled run must still clear the cancelling state on the way out.
			Assert.False(Src.IsCancelling());
		}

		[Fact]
		public void TransferConfirmDecidesAboutExistingFiles()
		{
			Write("src/over.txt", "new");
			Write("src/skip.txt", "new");
			Write("src/rename.txt", "new");
			Write("src/resume.txt", "0123456789");
			Write("dst/over.txt", "old");
			Write("dst/skip.txt", "old");
			Write("dst/rename.txt", "old");
			Write("dst/resume.txt", "0123XX");
			var reasons = new List<TransferConfirmReason>();
			Src.TransferConfirm += (s, e) =>
			{
				reasons.Add(e.ConfirmReason);
				switch (e.SourceFileInfo.Name)
				{
					case "over.txt": e.NextAction = TransferConfirmNextActions.Overwrite; break;
					case "skip.txt": e.NextAction = TransferConfirmNextActions.Skip; break;
					case "rename.txt": e.NextAction = TransferConfirmNextActions.Rename; e.NewName = "renamed.txt"; break;
					// The destination holds six bytes of the ten-byte source, so resuming appends
					// "6789" after "0123XX".
					case "resume.txt": Assert.True(e.CanPerform(TransferConfirmNextActions.ResumeFileTransfer)); e.NextAction = TransferConfirmNextActions.ResumeFileTransfer; break;
				}
			};
			var options = new TransferOptions((SearchCondition) null, FileExistsResolveAction.Confirm, false);
			FileSystem.TransferFiles(Src, P("src"), null, Dst, P("dst"), options);

			Assert.Equal("new", Read("dst/over.txt"));
			Assert.Equal("old", Read("dst/skip.txt"));
			Assert.Equal("old", Read("dst/rename.txt"));
			Assert.Equal("new", Read("dst/renamed.txt"));
			Assert.Equal("0123XX6789", Read("dst/resume.txt"));
			Assert.All(reasons, r => Assert.Equal(TransferConfirmReason.FileAlreadyExists, r));
			// skip.txt is the only skip. over, rename and resume count as the three transfers.
			Assert.Equal(1, Src.LastTransferStatistics.FilesSkipped);
			Assert.Equal(3, Src.LastTransferStatistics.FilesTransferred);
		}

		/// <summary>
		/// The last value says whether the comparer should see changed.txt as different. The name
		/// comparer sees the same name and never updates.
		/// </summary>
		public static IEnumerable<object[]> Comparers() => new[]
		{
			new object[] { "name", FileSystem.FileNameComparer, false },
			new object[] { "size", FileSystem.FileSizeComparer, true },
			new object[] { "time", FileSystem.FileLastWriteTimeComparer, true },
			new object[] { "attributes", FileSystem.FileAttributesComparer, true },
			new object[] { "content", FileSystem.FileContentComparer, true },
		};

		// Each case makes "changed.txt" differ in the one property its comparer looks at.
		[Theory]
		[MemberData(nameof(Comparers))]
		public void SynchronizeBothWaysWithEachComparer(string kind, FileComparer comparer, bool updates)
		{
			Write("src/same.txt", "same");
			Write("src/new.txt", "new");
			Write("src/sub/deep.txt", "deep");
			// Only the size case needs different lengths. "source" and "target" are both six
			// characters, so the other comparers see equal sizes.
			Write("src/changed.txt", kind == "size" ? "longer text" : "source");
			Write("dst/same.txt", "same");
			Write("dst/extra.txt", "extra");
			// In the time case the destination is dated 2019 against the source's default 2020.
			// Every other case leaves both at 2020.
			Write("dst/changed.txt", "target", kind == "time" ? new DateTime(2019, 1, 1) : null);
			if (kind == "attributes")
				File.SetAttributes(P("src/changed.txt"), FileAttributes.ReadOnly);
			var applied = new List<string>();
			var skipped = new List<string>();
			// Vetoes any change to veto.txt. The name falls back to CurrentFile when NewFile is
			// null.
			Dst.SyncApplyingChange += (s, e) => e.SkipChange = (e.NewFile ?? e.CurrentFile).Name == "veto.txt";
			Dst.SyncAppliedChange += (s, e) => applied.Add(e.ChangeType + " " + (e.NewFile ?? e.OldFile).Name);
			Dst.SyncSkippedChange += (s, e) => skipped.Add(e.ChangeType + " " + (e.NewFile ?? e.OldFile).Name);
			Write("src/veto.txt", "vetoed");

			FileSystem.Synchronize(Src, Dst, P("src"), P("dst"), true, new SyncOptions { Comparer = comparer });

			// extra.txt is deleted and veto.txt is never created.
			Assert.Equal(new[] { "/changed.txt", "/new.txt", "/same.txt", "/sub", "/sub/deep.txt" }, Tree(P("dst")));
			Assert.Equal(updates ? Read("src/changed.txt") : "target", Read("dst/changed.txt"));
			Assert.Equal(updates, applied.Contains("Update changed.txt"));
			Assert.Contains("Create new.txt", applied);
			Assert.Contains("Delete extra.txt", applied);
			// The only skipped change is the vetoed create.
			Assert.Equal(new[] { "Create veto.txt" }, skipped);

			// The other way: the destination is the master.
			Write("dst/only-dst.txt", "x");
			File.SetAttributes(P("src/changed.txt"), FileAttributes.Normal);
			// With the destination as master, the vetoing handler is still attached, so veto.txt
			// stays in src. Apart from it, the two trees must match.
			FileSystem.Synchronize(Src, Dst, P("src"), P("dst"), false, new SyncOptions { Comparer = comparer });
			Assert.Equal(Tree(P("dst")), Tree(P("src")).Where(f => f != "/veto.txt"));
			Assert.Equal("x", Read("src/only-dst.txt"));
		}

		[Fact]
		public void DeleteDirectoryWithConditionsAndDirectorySize()
		{
			MakeTree();
			Write("src/x.tmp", "12345");
			Write("src/sub/y.tmp", "123");
			Write("src/tmponly/z.tmp", "1");
			// The full tree is 300015 bytes plus 5 + 3 + 1 for the .tmp files, giving 300024.
			// Without recursion only a.txt, b.bin and x.tmp count, giving 300010. The *.tmp mask
			// alone gives 9.
			Assert.Equal(300024, Src.GetDirectorySize(P("src")));
			Assert.Equal(300010, Src.GetDirectorySize(P("src"), false));
			Assert.Equal(9, Src.GetDirectorySize(P("src"), true, "*.tmp"));

			// Only .tmp files are deleted, in every subfolder. tmponly, emptied this way,
			// disappears as well, while the empty folder and sub stay.
			Src.DeleteDirectory(P("src"), RecursionMode.ScanAllSubDirectories, new NameSearchCondition("*.tmp"));
			Assert.Equal(new[] { "/a.txt", "/b.bin", "/sub", "/sub/c.txt", "/sub/deep", "/sub/deep/d.txt" }, Tree(P("src")));

			// The true argument removes the folder with everything in it.
			Src.DeleteDirectory(P("src"), true);
			Assert.False(Directory.Exists(P("src")));
		}

		[Fact]
		public void ListDirectoryAppliesSearchConditions()
		{
			Write("d/report.TXT", "1234567890", new DateTime(2021, 6, 1));
			Write("d/notes.txt", "12", new DateTime(2022, 6, 1));
			Write("d/image.png", "12345", new DateTime(2023, 6, 1));
			Write("d/readme", "1");
			Directory.CreateDirectory(P("d", "folder"));
			File.SetAttributes(P("d/notes.txt"), FileAttributes.ReadOnly);
			// The flag returns folders even when the condition rejects them. With "*.png" it lists
			// folder as well as image.png.
			string[] List(SearchCondition c, bool dirs = false) => Src.ListDirectory(P("d"), c, dirs).Select(f => f.Name).OrderBy(n => n).ToArray();

			Assert.Equal(new[] { "notes.txt", "report.TXT" }, List(new NameSearchCondition("*.txt")));
			Assert.Equal(new[] { "image.png", "notes.txt", "report.TXT" }, List(SearchCondition.Masks("*.txt;*.png")));
			// "*.*" also matches readme, which has no dot, and the folder.
			Assert.Equal(new[] { "folder", "image.png", "notes.txt", "readme", "report.TXT" }, List(new NameSearchCondition("*.*")));
			Assert.Equal(new[] { "folder", "image.png" }, List(new NameSearchCondition("*.png"), true));
			// The size must exceed 2 and the entry must be a file. That drops the folder, readme
			// (1 byte) and notes.txt (exactly 2 bytes).
			Assert.Equal(new[] { "image.png", "report.TXT" }, List(SearchCondition.SizeGreaterThan(2) & new NameSearchCondition("*.*", SearchConditionFileTypes.File)));
			Assert.Equal(new[] { "notes.txt" }, List(new AttributeSearchCondition(FileAttributes.ReadOnly)));
			// The folder was made during the test and carries the current time, so it counts as
			// modified after 2022.
			Assert.Equal(new[] { "folder", "image.png", "notes.txt" }, List(SearchCondition.ModifiedAfter(new DateTime(2022, 1, 1))));
			Assert.Equal(new[] { "folder", "readme", "report.TXT" }, List(!SearchCondition.ModifiedBetween(new DateTime(2022, 1, 1), new DateTime(2024, 1, 1))));
			Assert.Equal(new[] { "notes.txt", "readme" }, List(new NameSearchCondition("readme") | new AttributeSearchCondition(FileAttributes.ReadOnly)));
			// Minus means "and not": txt files that are not read-only.
			Assert.Equal(new[] { "report.TXT" }, List(new NameSearchCondition("*.txt") - new AttributeSearchCondition(FileAttributes.ReadOnly)));
			// UnfilteredCount counts all five entries seen before the condition was applied.
			Assert.Equal(5, Src.ListDirectory(P("d"), new NameSearchCondition("*.png")).UnfilteredCount);
		}

		[Fact]
		public void BeginEndFormsRaiseCompletedAndCancelStopsATransfer()
		{
			MakeTree();
			var done = new ManualResetEvent(false);
			long size = 0;
			object state = null;
			// The Completed handler ends the call with e.AsyncResult and receives the state passed
			// as the last Begin argument.
			Src.GetDirectorySizeCompleted += (s, e) => { size = Src.EndGetDirectorySize(e.AsyncResult); state = e.AsyncState; done.Set(); };
			Src.BeginGetDirectorySize(P("src"), true, null, "state");
			// Waits up to ten seconds for the handler, which runs outside the test thread.
			Assert.True(done.WaitOne(10000));
			Assert.Equal(300015, size);
			Assert.Equal("state", state);

			// Without recursion the listing holds a.txt, b.bin, sub and empty.
			Assert.Equal(4, Src.EndListDirectory(Src.BeginListDirectory(P("src"))).Count);
			Directory.CreateDirectory(P("sync"));
			Src.EndSynchronize(Src.BeginSynchronize(Dst, P("src"), P("sync"), true, new SyncOptions()));
			Assert.Equal(Tree(P("src")), Tree(P("sync")));
			Directory.CreateDirectory(P("gone"));
			Src.EndDeleteDirectory(Src.BeginDeleteDirectory(P("gone")));
			// The true argument is needed because sync is not empty, unlike gone.
			Src.EndDeleteDirectory(Src.BeginDeleteDirectory(P("sync"), true));
			Assert.False(Directory.Exists(P("gone")) || Directory.Exists(P("sync")));

			// Cancel from a progress handler, in the middle of the big file.
			Src.Progress += (s, e) => { if (e.State == TransferState.Downloading && e.SourcePath.EndsWith("b.bin")) Src.Cancel(); };
			var ex = Assert.Throws<FileOperationException>(() => FileSystem.TransferFiles(Src, P("src"), null, Dst, P("dst"), new TransferOptions()));
			Assert.Equal(FileOperationExceptionStatus.OperationCancelled, ex.Status);
			Assert.True(new FileInfo(P("dst", "b.bin")).Length < 300000);
			Assert.False(File.Exists(P("dst", "sub", "c.txt")));
			// a.txt may or may not be copied before b.bin, depending on listing order.
			// FilesTransferred is therefore tied to whether a.txt exists.
			Assert.Equal(File.Exists(P("dst", "a.txt")) ? 1 : 0, Src.LastTransferStatistics.FilesTransferred);
			Assert.Equal(4, Src.LastTransferStatistics.TotalFiles);
		}
	}
}
