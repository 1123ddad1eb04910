/*
 * Resolves, once when the class is initialized, the MethodInfo of each Ftp public method that a
 * Begin/End pair needs, looking each up by name and exact parameter types. Many Ftp methods are
 * overloaded, so the type list alone decides which overload a field gets.
 */
using System;
using System.IO;
using System.Reflection;
using Quatezo.IO;
using Quatezo.Net;

/// <summary>
/// The <c>Ftp</c> methods its Begin/End pairs run (003's async dispatcher takes the method).
/// </summary>
internal static class FtpMethodInfoStore
{
	/// <summary>
	/// The path form takes four parameters ending in two longs; the stream form takes three, ending
	/// in one long.
	/// </summary>
	public static readonly MethodInfo AppendFileFromPath = Get("AppendFile", typeof(string), typeof(string), typeof(long), typeof(long));
	public static readonly MethodInfo AppendFileFromStream = Get("AppendFile", typeof(Stream), typeof(string), typeof(long));
	/// <summary>
	/// These four overloads differ only by parameter types: (string, string, TransferOptions),
	/// (string, string[], string, TransferOptions), (string, IFileInfo[], string, TransferOptions)
	/// and (string, string, string).
	/// </summary>
	public static readonly MethodInfo UploadFilesFromPath = Get("UploadFiles", typeof(string), typeof(string), typeof(TransferOptions));
	public static readonly MethodInfo UploadFilesFromNames = Get("UploadFiles", typeof(string), typeof(string[]), typeof(string), typeof(TransferOptions));
	public static readonly MethodInfo UploadFilesFromInfos = Get("UploadFiles", typeof(string), typeof(IFileInfo[]), typeof(string), typeof(TransferOptions));
	public static readonly MethodInfo UploadFilesByPattern = Get("UploadFiles", typeof(string), typeof(string), typeof(string));
	/// <summary>
	/// Same four shapes as the UploadFiles fields above.
	/// </summary>
	public static readonly MethodInfo DownloadFilesFromPath = Get("DownloadFiles", typeof(string), typeof(string), typeof(TransferOptions));
	public static readonly MethodInfo DownloadFilesFromNames = Get("DownloadFiles", typeof(string), typeof(string[]), typeof(string), typeof(TransferOptions));
	public static readonly MethodInfo DownloadFilesFromInfos = Get("DownloadFiles", typeof(string), typeof(IFileInfo[]), typeof(string), typeof(TransferOptions));
	public static readonly MethodInfo DownloadFilesByPattern = Get("DownloadFiles", typeof(string), typeof(string), typeof(string));
	/// <summary>
	/// MoveFiles has five overloads here, the two-string one included.
	/// </summary>
	public static readonly MethodInfo MoveFilesWithOptions = Get("MoveFiles", typeof(string), typeof(string), typeof(TransferOptions));
	public static readonly MethodInfo MoveFilesByPattern = Get("MoveFiles", typeof(string), typeof(string), typeof(string));
	public static readonly MethodInfo MoveFilesFromInfos = Get("MoveFiles", typeof(string), typeof(IFileInfo[]), typeof(string), typeof(TransferOptions));
	public static readonly MethodInfo MoveFilesFromNames = Get("MoveFiles", typeof(string), typeof(string[]), typeof(string), typeof(TransferOptions));
	public static readonly MethodInfo MoveAllFiles = Get("MoveFiles", typeof(string), typeof(string));
	public static readonly MethodInfo SetFilePermissions = Get("SetFilePermissions", typeof(string), typeof(int));
	public static readonly MethodInfo SetFilePermissionsString = Get("SetFilePermissions", typeof(string), typeof(string));
	/// <summary>
	/// Three overloads differing only in the second parameter: FtpFilePermissions, int or string.
	/// </summary>
	public static readonly MethodInfo SetMultipleFilesPermissions = Get("SetMultipleFilesPermissions", typeof(string), typeof(FtpFilePermissions), typeof(RecursionMode), typeof(SearchCondition));
	public static readonly MethodInfo SetMultipleFilesPermissionsInt32 = Get("SetMultipleFilesPermissions", typeof(string), typeof(int), typeof(RecursionMode), typeof(SearchCondition));
	public static readonly MethodInfo SetMultipleFilesPermissionsString = Get("SetMultipleFilesPermissions", typeof(string), typeof(string), typeof(RecursionMode), typeof(SearchCondition));
	/// <summary>
	/// An empty type list matches only a parameterless overload.
	/// </summary>
	public static readonly MethodInfo GetServerTimeDifference = Get("GetServerTimeDifference");
	public static readonly MethodInfo KeepAlive = Get("KeepAlive");
	public static readonly MethodInfo Connect = Get("Connect", typeof(string));
	public static readonly MethodInfo ConnectToPort = Get("Connect", typeof(string), typeof(int));
	public static readonly MethodInfo Disconnect = Get("Disconnect");
	public static readonly MethodInfo Authenticate = Get("Authenticate", typeof(string), typeof(string));
	public static readonly MethodInfo DownloadFile = Get("DownloadFile", typeof(string), typeof(string));
	public static readonly MethodInfo DownloadFileToStream = Get("DownloadFile", typeof(string), typeof(Stream));
	/// <summary>
	/// Overloads with extra long parameters: the file-to-stream one adds one long, the path-to-path
	/// one adds two.
	/// </summary>
	public static readonly MethodInfo DownloadFileToStreamFromOffset = Get("DownloadFile", typeof(string), typeof(Stream), typeof(long));
	public static readonly MethodInfo DownloadFileFromOffset = Get("DownloadFile", typeof(string), typeof(string), typeof(long), typeof(long));
	public static readonly MethodInfo UploadFile = Get("UploadFile", typeof(string), typeof(string));
	public static readonly MethodInfo UploadFileFromStream = Get("UploadFile", typeof(Stream), typeof(string));
	public static readonly MethodInfo UploadFileFromStreamToOffset = Get("UploadFile", typeof(Stream), typeof(string), typeof(long), typeof(long));
	/// <summary>
	/// This one takes three longs after the two strings, one more than the stream form above it, so
	/// the types must stay in that order and count.
	/// </summary>
	public static readonly MethodInfo UploadFileToOffset = Get("UploadFile", typeof(string), typeof(string), typeof(long), typeof(long), typeof(long));

	static MethodInfo Get(string name, params Type[] parameters)
	{
		// Type.GetMethod with a type array searches public methods and returns null when none
		// matches exactly, so a changed Ftp signature leaves the field null and shows only when it
		// is used.
		return typeof(Ftp).GetMethod(name, parameters);
	}
}
