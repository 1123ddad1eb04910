/*
 * Permission bits laid out like Unix mode bits: three bits each for public, group and owner, then
 * sticky, setgid and setuid.
 */
using System;

namespace Quatezo.Net {
	[Flags]
    public enum FtpFilePermissions
    {
		None = 0,
		PublicExecute = 0x01,
		PublicWrite = 0x02,
		PublicRead = 0x04,
		GroupExecute = 0x08,
		GroupWrite = 0x10,
		GroupRead = 0x20,
		OwnerExecute = 0x40,
		OwnerWrite = 0x80,
		OwnerRead = 0x100,
		Sticky = 0x200,
		SetGid = 0x400,
		SetUid = 0x800,
		/// <summary>
		/// 0xFFF, all twelve bits; for example, rwxr-xr-x (octal 755) is the owner's three bits
		/// plus GroupRead, GroupExecute, PublicRead and PublicExecute, which gives 0x1ED.
		/// </summary>
		All = PublicExecute | PublicWrite | PublicRead | GroupExecute | GroupWrite | GroupRead | OwnerExecute | OwnerWrite | OwnerRead | Sticky | SetGid | SetUid
	}
}
