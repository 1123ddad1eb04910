using System;
using System.Reflection;

/// <summary>
/// Caches reflection handles to FileSystem overloads once, in the static constructor.
/// </summary>
internal class FileSystemMethods
{
    public static readonly MethodInfo GetDirectorySizeMethod;
    public static readonly MethodInfo DeleteDirectoryRecursiveMethod;
    public static readonly MethodInfo DeleteDirectoryMethod;
    public static readonly MethodInfo SetCurrentDirectoryMethod;
    public static readonly MethodInfo GetLastWriteTimeMethod;
    public static readonly MethodInfo FileExistsMethod;
    public static readonly MethodInfo GetFileLengthMethod;
    public static readonly MethodInfo GetFileInfoMethod;
    public static readonly MethodInfo ListDirectoryMethod;
    public static readonly MethodInfo ListNameMethod;
    public static readonly MethodInfo ListRawNameMethod;
    public static readonly MethodInfo RenameMethod;
    public static readonly MethodInfo SetLastWriteTimeMethod;
    public static readonly MethodInfo SynchronizeMethod;
    public static readonly MethodInfo CreateDirectoryMethod;
    public static readonly MethodInfo DeleteFileMethod;
    public static readonly MethodInfo DirectoryExistsMethod;

    /// <summary>
    /// GetMethod returns null rather than throwing when no overload matches. If a signature below
    /// changes, the matching field becomes null and only fails when it is used.
    /// </summary>
    static FileSystemMethods()
    {
        GetDirectorySizeMethod = typeof(Quatezo.IO.FileSystem).GetMethod("GetDirectorySize", new Type[] { typeof(string), typeof(bool), typeof(Quatezo.IO.SearchCondition) });
        // DeleteDirectory is overloaded. The Type arrays pick the recursive overload here and the
        // single-string one on the next line, so the arrays must match the real parameter lists
        // exactly.
        DeleteDirectoryRecursiveMethod = typeof(Quatezo.IO.FileSystem).GetMethod("DeleteDirectory", new Type[] { typeof(string), typeof(Quatezo.IO.RecursionMode), typeof(Quatezo.IO.SearchCondition) });
        DeleteDirectoryMethod = typeof(Quatezo.IO.FileSystem).GetMethod("DeleteDirectory", new Type[] { typeof(string) });
        SetCurrentDirectoryMethod = typeof(Quatezo.IO.FileSystem).GetMethod("SetCurrentDirectory", new Type[] { typeof(string) });
        GetLastWriteTimeMethod = typeof(Quatezo.IO.FileSystem).GetMethod("GetLastWriteTime", new Type[] { typeof(string) });
        FileExistsMethod = typeof(Quatezo.IO.FileSystem).GetMethod("FileExists", new Type[] { typeof(string) });
        GetFileLengthMethod = typeof(Quatezo.IO.FileSystem).GetMethod("GetFileLength", new Type[] { typeof(string) });
        GetFileInfoMethod = typeof(Quatezo.IO.FileSystem).GetMethod("GetFileInfo", new Type[] { typeof(string) });
        ListDirectoryMethod = typeof(Quatezo.IO.FileSystem).GetMethod("ListDirectory", new Type[] { typeof(string), typeof(Quatezo.IO.SearchCondition), typeof(bool) });
        ListNameMethod = typeof(Quatezo.IO.FileSystem).GetMethod("ListName", new Type[] { typeof(string) });
        ListRawNameMethod = typeof(Quatezo.IO.FileSystem).GetMethod("ListRawName", new Type[] { typeof(string) });
        RenameMethod = typeof(Quatezo.IO.FileSystem).GetMethod("Rename", new Type[] { typeof(string), typeof(string) });
        SetLastWriteTimeMethod = typeof(Quatezo.IO.FileSystem).GetMethod("SetLastWriteTime", new Type[] { typeof(string), typeof(DateTime) });
        // The first parameter is the destination FileSystem, followed by two paths, a bool and
        // SyncOptions.
        SynchronizeMethod = typeof(Quatezo.IO.FileSystem).GetMethod("Synchronize", new Type[] { typeof(Quatezo.IO.FileSystem), typeof(string), typeof(string), typeof(bool), typeof(Quatezo.IO.SyncOptions) });
        CreateDirectoryMethod = typeof(Quatezo.IO.FileSystem).GetMethod("CreateDirectory", new Type[] { typeof(string) });
        DeleteFileMethod = typeof(Quatezo.IO.FileSystem).GetMethod("DeleteFile", new Type[] { typeof(string) });
        DirectoryExistsMethod = typeof(Quatezo.IO.FileSystem).GetMethod("DirectoryExists", new Type[] { typeof(string) });
    }
}
