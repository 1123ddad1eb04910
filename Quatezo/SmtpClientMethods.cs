/*
 * Looks up SmtpClient methods once and keeps them as MethodInfo fields, so callers can invoke them
 * by reflection without repeating the search. Each overload is picked by its exact parameter
 * types, so methods sharing a name, such as Authenticate or Send, get separate fields. GetMethod
 * returns null instead of throwing when no public method matches, so a field is null if SmtpClient
 * lacks that signature.
 */
using System;
using System.Reflection;
using Quatezo.Net;
using Quatezo.Net.Mail;

#region Class SmtpClientMethods

/// <summary>
/// Provides easier access to <see cref="Quatezo.Net.Mail.SmtpClient"/> members through reflection.
/// </summary>
internal static class SmtpClientMethods
{
    public static readonly MethodInfo Disconnect;

    public static readonly MethodInfo AuthenticateWithPassword;
    public static readonly MethodInfo AuthenticateWithoutPassword;
    public static readonly MethodInfo AuthenticateSspi;

    public static readonly MethodInfo SendCommand;
    public static readonly MethodInfo ReadResponse;
    public static readonly MethodInfo KeepAlive;

    public static readonly MethodInfo Verify;
    public static readonly MethodInfo EnhancedTurn;

    public static readonly MethodInfo SendMailMessageWithEnvelope;
    public static readonly MethodInfo SendMailMessage;

    public static readonly MethodInfo SendSimpleMessage;
    public static readonly MethodInfo SendFile;

    public static readonly MethodInfo SendStream;

    public static readonly MethodInfo Connect;

    /// <summary>
    /// Runs once, before any field is first read, so all fields are set together.
    /// </summary>
    static SmtpClientMethods()
    {
        // An empty Type array selects the overload with no parameters.
        Disconnect = typeof(SmtpClient).GetMethod("Disconnect", new Type[0]);

        // The three Authenticate overloads differ in their arguments: two strings and a method, a
        // method alone, or an SSPI method with four strings.
        AuthenticateWithPassword = typeof(SmtpClient).GetMethod("Authenticate",
            new Type[] { typeof(string), typeof(string), typeof(MailClientAuthenticationMethod) });
        AuthenticateWithoutPassword = typeof(SmtpClient).GetMethod("Authenticate",
            new Type[] { typeof(MailClientAuthenticationMethod) });
        AuthenticateSspi = typeof(SmtpClient).GetMethod("Authenticate",
            new Type[] { typeof(SspiAuthenticationMethod), typeof(string), typeof(string), typeof(string), typeof(string) });

        SendCommand = typeof(SmtpClient).GetMethod("SendCommand", new Type[] { typeof(string) });
        ReadResponse = typeof(SmtpClient).GetMethod("ReadResponse", new Type[0]);
        KeepAlive = typeof(SmtpClient).GetMethod("KeepAlive", new Type[0]);

        Verify = typeof(SmtpClient).GetMethod("Verify", new Type[] { typeof(string) });
        EnhancedTurn = typeof(SmtpClient).GetMethod("EnhancedTurn", new Type[] { typeof(string) });

        // The five Send overloads: a MailMessage with two strings, a MailMessage alone, four
        // strings, one string, and a Stream.
        SendMailMessageWithEnvelope = typeof(SmtpClient).GetMethod("Send", new Type[] { typeof(MailMessage), typeof(string), typeof(string) });
        SendMailMessage = typeof(SmtpClient).GetMethod("Send", new Type[] { typeof(MailMessage) });
        SendSimpleMessage = typeof(SmtpClient).GetMethod("Send",
            new Type[] { typeof(string), typeof(string), typeof(string), typeof(string) });

        SendFile = typeof(SmtpClient).GetMethod("Send", new Type[] { typeof(string) });

        SendStream = typeof(SmtpClient).GetMethod("Send", new Type[] { typeof(System.IO.Stream) });

        // Connect
        Connect = typeof(SmtpClient).GetMethod("Connect", new Type[] { typeof(string), typeof(int), typeof(SecurityMode) });
    }
}
#endregion
