using System;

/// <summary>
/// Represents a mail exchange host with its preference.
/// </summary>
internal class Quatezo_QQ : System.IComparable
{
    readonly int preference;
    readonly string exchange;

    public Quatezo_QQ(int preference, string exchange)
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
    public int Quatezo_Q9G
    {
        get { return preference; }
    }

    /// <summary>
    /// Gets MX host.
    /// </summary>
    public string Quatezo_R9G
    {
        get { return exchange; }
    }
    
    public override string ToString()
    {
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, 
            "{0} ({1})", this.exchange, this.preference);
    }

    /// <summary>
    /// Hosts are ordered by preference, lowest first, as in DNS MX records. The exchange name is
    /// ignored, so equal preferences compare as equal.
    /// </summary>
    public int CompareTo(object obj)
    {
        var other = obj as Quatezo_QQ;
        // A null object or another type returns -1, so this host sorts before it.
        if (other == null) {
            return -1;
        }

        return preference.CompareTo(other.Quatezo_Q9G);
    }
}
