using System;
using System.Reflection;
using Quatezo.Net;
using Quatezo.Net.Mail;

#region Class Quatezo_PQ

/// <summary>
/// Provides easier access to <see cref="Quatezo.Net.Mail.SmtpClient"/> members through reflection.
/// </summary>
internal static class Quatezo_PQ
{
    public static readonly MethodInfo Quatezo_XHF;

    public static readonly MethodInfo Quatezo_G9G;
    public static readonly MethodInfo Quatezo_H9G;
    public static readonly MethodInfo Quatezo_FGF;

    public static readonly MethodInfo Quatezo_CIF;
    public static readonly MethodInfo Quatezo_TAF;
    public static readonly MethodInfo Quatezo_I9G;

    public static readonly MethodInfo Quatezo_DKE;
    public static readonly MethodInfo Quatezo_J9G;

    public static readonly MethodInfo Quatezo_K9G;
    public static readonly MethodInfo Quatezo_M9G;

    public static readonly MethodInfo Quatezo_L9G;
    public static readonly MethodInfo Quatezo_N9G;

    public static readonly MethodInfo Quatezo_O9G;

    public static readonly MethodInfo Quatezo_VNC;

    /// <summary>
    /// Each method is found by its exact name and parameter types. If no public method matches,
    /// GetMethod returns null and does not throw, so renaming or changing an SmtpClient signature
    /// leaves the field null.
    /// </summary>
    static Quatezo_PQ()
    {
        // An empty Type array selects only the overload that takes no parameters.
        Quatezo_XHF = typeof(SmtpClient).GetMethod("Disconnect", new Type[0]);

        Quatezo_G9G = typeof(SmtpClient).GetMethod("Authenticate",
            new Type[] { typeof(string), typeof(string), typeof(MailClientAuthenticationMethod) });
        Quatezo_H9G = typeof(SmtpClient).GetMethod("Authenticate",
            new Type[] { typeof(MailClientAuthenticationMethod) });
        Quatezo_FGF = typeof(SmtpClient).GetMethod("Authenticate",
            new Type[] { typeof(SspiAuthenticationMethod), typeof(string), typeof(string), typeof(string), typeof(string) });

        Quatezo_CIF = typeof(SmtpClient).GetMethod("SendCommand", new Type[] { typeof(string) });
        Quatezo_TAF = typeof(SmtpClient).GetMethod("ReadResponse", new Type[0]);
        Quatezo_I9G = typeof(SmtpClient).GetMethod("KeepAlive", new Type[0]);

        Quatezo_DKE = typeof(SmtpClient).GetMethod("Verify", new Type[] { typeof(string) });
        Quatezo_J9G = typeof(SmtpClient).GetMethod("EnhancedTurn", new Type[] { typeof(string) });

        // The Send overloads can only be told apart by their parameter lists, so each lookup must
        // list exactly the types of one overload.
        Quatezo_K9G = typeof(SmtpClient).GetMethod("Send", new Type[] { typeof(MailMessage), typeof(string), typeof(string) });
        Quatezo_M9G = typeof(SmtpClient).GetMethod("Send", new Type[] { typeof(MailMessage) });
        Quatezo_L9G = typeof(SmtpClient).GetMethod("Send",
            new Type[] { typeof(string), typeof(string), typeof(string), typeof(string) });

        Quatezo_N9G = typeof(SmtpClient).GetMethod("Send", new Type[] { typeof(string) });

        Quatezo_O9G = typeof(SmtpClient).GetMethod("Send", new Type[] { typeof(System.IO.Stream) });

        // Connect
        Quatezo_VNC = typeof(SmtpClient).GetMethod("Connect", new Type[] { typeof(string), typeof(int), typeof(SecurityMode) });
    }
}
#endregion
