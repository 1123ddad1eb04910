/*
 * Looks up, once, the reflection handles for a set of public methods of Quatezo.IO.FileSystem and
 * keeps them in static read-only fields. The static constructor runs before any field is first
 * read, so every field is filled before use and is never reassigned afterwards. Each lookup names
 * the method and its exact parameter types. Type.GetMethod returns null when no public method has
 * that name and parameter list, so a renamed or changed overload leaves its field null rather than
 * failing here.
 */
using System;
using System.Reflection;

internal class MethodInfoStore
{
    public static readonly MethodInfo GetDirectorySize;
    public static readonly MethodInfo DeleteDirectoryWithOptions;
    public static readonly MethodInfo DeleteDirectory;
    public static readonly MethodInfo SetCurrentDirectory;
    public static readonly MethodInfo GetLastWriteTime;
    public static readonly MethodInfo FileExists;
    public static readonly MethodInfo GetFileLength;
    public static readonly MethodInfo GetFileInfo;
    public static readonly MethodInfo ListDirectory;
    public static readonly MethodInfo ListName;
    public static readonly MethodInfo ListRawName;
    public static readonly MethodInfo Rename;
    public static readonly MethodInfo SetLastWriteTime;
    public static readonly MethodInfo Synchronize;
    public static readonly MethodInfo CreateDirectory;
    public static readonly MethodInfo DeleteFile;
    public static readonly MethodInfo DirectoryExists;

    /// <summary>
    /// Overloads with the same name are told apart only by the Type array.
    /// DeleteDirectoryWithOptions gets the (string, RecursionMode, SearchCondition) form of
    /// DeleteDirectory, and DeleteDirectory gets the single-string form. An array that matches no
    /// overload exactly yields null.
    /// </summary>
    static MethodInfoStore()
    {
        GetDirectorySize = typeof(Quatezo.IO.FileSystem).GetMethod("GetDirectorySize", new Type[] { typeof(string), typeof(bool), typeof(Quatezo.IO.SearchCondition) });
        DeleteDirectoryWithOptions = typeof(Quatezo.IO.FileSystem).GetMethod("DeleteDirectory", new Type[] { typeof(string), typeof(Quatezo.IO.RecursionMode), typeof(Quatezo.IO.SearchCondition) });
        DeleteDirectory = typeof(Quatezo.IO.FileSystem).GetMethod("DeleteDirectory", new Type[] { typeof(string) });
        SetCurrentDirectory = typeof(Quatezo.IO.FileSystem).GetMethod("SetCurrentDirectory", new Type[] { typeof(string) });
        GetLastWriteTime = typeof(Quatezo.IO.FileSystem).GetMethod("GetLastWriteTime", new Type[] { typeof(string) });
        FileExists = typeof(Quatezo.IO.FileSystem).GetMethod("FileExists", new Type[] { typeof(string) });
        GetFileLength = typeof(Quatezo.IO.FileSystem).GetMethod("GetFileLength", new Type[] { typeof(string) });
        GetFileInfo = typeof(Quatezo.IO.FileSystem).GetMethod("GetFileInfo", new Type[] { typeof(string) });
        ListDirectory = typeof(Quatezo.IO.FileSystem).GetMethod("ListDirectory", new Type[] { typeof(string), typeof(Quatezo.IO.SearchCondition), typeof(bool) });
        ListName = typeof(Quatezo.IO.FileSystem).GetMethod("ListName", new Type[] { typeof(string) });
        ListRawName = typeof(Quatezo.IO.FileSystem).GetMethod("ListRawName", new Type[] { typeof(string) });
        Rename = typeof(Quatezo.IO.FileSystem).GetMethod("Rename", new Type[] { typeof(string), typeof(string) });
        SetLastWriteTime = typeof(Quatezo.IO.FileSystem).GetMethod("SetLastWriteTime", new Type[] { typeof(string), typeof(DateTime) });
        // Synchronize is looked up with a FileSystem as its first parameter, followed by two
        // strings, a bool and a SyncOptions, in that order.
        Synchronize = typeof(Quatezo.IO.FileSystem).GetMethod("Synchronize", new Type[] { typeof(Quatezo.IO.FileSystem), typeof(string), typeof(string), typeof(bool), typeof(Quatezo.IO.SyncOptions) });
        CreateDirectory = typeof(Quatezo.IO.FileSystem).GetMethod("CreateDirectory", new Type[] { typeof(string) });
        DeleteFile = typeof(Quatezo.IO.FileSystem).GetMethod("DeleteFile", new Type[] { typeof(string) });
        DirectoryExists = typeof(Quatezo.IO.FileSystem).GetMethod("DirectoryExists", new Type[] { typeof(string) });
    }
}
