/*
 * Holds a fixed host name and preference pair, shows it as "host (preference)" and orders
 * instances by preference alone, lower values first.
 */
using System;

/// <summary>
/// Represents a mail exchange host with its preference.
/// </summary>
internal class MailExchange : System.IComparable
{
    readonly int preference;
    readonly string exchange;

    public MailExchange(int preference, string exchange)
    {
        if (exchange == null) {
            throw new ArgumentNullException("exchange");
        }

        this.preference = preference;
        this.exchange = exchange;
    }

    /// <summary>
    /// Gets preference.
    /// </summary>
    public int Preference
    {
        get { return preference; }
    }

    /// <summary>
    /// Gets MX host.
    /// </summary>
    public string Exchange
    {
        get { return exchange; }
    }
    
    public override string ToString()
    {
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, 
            "{0} ({1})", this.exchange, this.preference);
    }

    public int CompareTo(object obj)
    {
        var other = obj as MailExchange;
        // Any object that is not a MailExchange, null included, compares as -1, so this instance
        // sorts before it.
        if (other == null) {
            return -1;
        }

        // Equal preferences return 0; the host name never breaks ties.
        return preference.CompareTo(other.Preference);
    }
}
