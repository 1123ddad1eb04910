/*
 * Passes single listing lines to FtpFileInfo.Parse with no connection and checks the name, length,
 * folder flag and the month and day of the write time. The cases cover Unix-style lines, including
 * a French month abbreviation and names with spaces, DOS-style lines with <DIR>, a comma-separated
 * line starting with '+', and machine-listing facts.
 */
using System;
using Quatezo.Net;
using Xunit;

namespace Quatezo.Tests
{
	// The listing parser on lines of the formats it knows (no server).
	public class FtpListingTests
	{
		[Theory]
		[InlineData("-rw-r--r--   1 owner    group        1234 Mar  4 05:06 report.txt", "report.txt", 1234L, false, 3, 4)]
		[InlineData("drwxr-x---   2 owner    group        4096 Jan 15  2019 My Folder", "My Folder", 4096L, true, 1, 15)]
		[InlineData("-rw-r--r--   1 owner    group          77 déc 24  2020 noel.txt", "noel.txt", 77L, false, 12, 24)]
		[InlineData("-rw-r--r--   1 owner    group          77 nov 11  2020 nov.txt", "nov.txt", 77L, false, 11, 11)]
		[InlineData("03-04-21  05:06PM                 1234 report.txt", "report.txt", 1234L, false, 3, 4)]
		[InlineData("01-15-19  10:00AM       <DIR>          My Folder", "My Folder", 0L, true, 1, 15)]
		[InlineData("+i8388621.48594,m825718503,r,s280,\tdjb.html", "djb.html", 280L, false, 3, 1)]
		public void ParsesListingLines(string line, string name, long length, bool directory, int month, int day)
		{
			// The DOS <DIR> line must give length 0. The Unix lines must keep a name with a space
			// whole.
			FtpFileInfo item = FtpFileInfo.Parse(null, line);
			Assert.Equal(name, item.Name);
			Assert.Equal(length, item.Length);
			Assert.Equal(directory, item.IsDirectory);
			Assert.Equal(month, item.LastWriteTime.Month);
			Assert.Equal(day, item.LastWriteTime.Day);
		}

		[Fact]
		public void ParsesMachineListingFacts()
		{
			FtpFileInfo item = FtpFileInfo.Parse(null, "type=file;size=5;modify=20210304050607;UNIX.mode=0644; one.txt", FtpListingCommand.MachineProcessingList);
			Assert.Equal("one.txt", item.Name);
			Assert.Equal(5, item.Length);
			// The modify fact is read as UTC, so the time is compared after ToUniversalTime.
			Assert.Equal(new DateTime(2021, 3, 4, 5, 6, 7), item.LastWriteTime.ToUniversalTime());
			Assert.True(FtpFileInfo.Parse(null, "type=dir;modify=20210304050607; sub", FtpListingCommand.MachineProcessingList).IsDirectory);
		}
	}
}
