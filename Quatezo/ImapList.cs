/*
 * Parses the text of an IMAP parenthesized list into items: nested lists, literal bytes, quoted
 * strings, atoms, and null for NIL. Parse builds the top level, and the private constructor calls
 * itself for each "(" with the same reader. Each nested call consumes its list through the
 * matching ")", so the caller continues just after it. The literal bytes come from the response
 * rather than the text. GetString turns a string or byte item into text.
 */
using System.Collections;
using Quatezo.Net.Mail;

class ImapList
{
    /// <summary>
    /// Each entry is an ImapList, a byte array from a literal, a string, or null for NIL.
    /// </summary>
    private readonly ArrayList _items;
    private readonly System.Text.Encoding _encoding;

    public int Count
    {
        get { return _items.Count; }
    }

    public object GetItem(int index)
    {
        return _items[index];
    }

    /// <summary>
    /// Returns null for NIL and for nested lists, because ConvertToString only handles strings and
    /// byte arrays.
    /// </summary>
    public string GetString(int index)
    {
        return ConvertToString(_items[index], _encoding);
    }

    /// <summary>
    /// With decode set, a non-null result is passed through MailHeader.DecodeMimeHeader; null stays
    /// null.
    /// </summary>
    public string GetString(int index, bool decode)
    {
        string Result = GetString(index);

        if (decode && Result != null)
        {
            Result = MailHeader.DecodeMimeHeader(Result);
        }

        return Result;
    }

    /// <summary>
    /// Strings come back as they are, byte arrays are decoded with the given encoding, and anything
    /// else, including null and nested lists, gives null.
    /// </summary>
    public static string ConvertToString(object value, System.Text.Encoding encoding)
    {
        string Result = value as string;

        if (Result != null)
        {
            return Result;
        }
        
        byte[] Bytes = value as byte[];
        
        if (Bytes != null)
        {
            return encoding.GetString(Bytes, 0, Bytes.Length);
        }

        return null;
    }

    /// <summary>
    /// Top-level parse: not nested, so no "(" is required, the whole text is read, and a stray ")"
    /// is an error.
    /// </summary>
    public static ImapList Parse(string text, ImapResponse response, System.Text.Encoding encoding)
    {
        return new ImapList(new ImapListReader(text), response, false, encoding);
    }

    /// <summary>
    /// For a nested list the reader must be on "(". It returns with the reader just past the
    /// matching ")".
    /// </summary>
    private ImapList(ImapListReader reader, ImapResponse response, bool nested, System.Text.Encoding encoding)
    {
        if (nested)
        {
            if (reader.Current != '(')
            {
                throw new ImapException(ImapStrings.ParseError, MailClientExceptionStatus.ParsingError);
            }
            reader.MoveNext();
        }

        reader.SkipSpaces();
        _items = new ArrayList();
        _encoding = encoding;

        while (!reader.IsEnd)
        {
            string Value;
            
            switch (reader.Current)
            {
                case ')':
                    if (!nested)
                    {
                        throw new ImapException(ImapStrings.ParseError, MailClientExceptionStatus.ParsingError);
                    }

                    reader.MoveNext();
                    // The reader is left after the ")" so the calling level's SkipSpaces and loop
                    // carry on from there.
                    return;
                case '(':
                    ImapList Item = new ImapList(reader, response, true, _encoding);
                    _items.Add(Item);
                    break;
                // For "{5}" the length 5 is read from the text and that many bytes are taken from
                // the response with TakeLiteral.
                case '{':
                    int Bytes = reader.ReadLiteralLength();
                    var Buffer = response.TakeLiteral(Bytes);
                    _items.Add(Buffer);
                    break;
                case '"':
                    Value = reader.ReadQuotedString();
                    _items.Add(Value);
                    break;
                default:
                    Value = reader.ReadAtom();

                    // The comparison is case-sensitive, so only an exact atom NIL becomes null;
                    // "nil" and the quoted string "NIL" stay strings.
                    if (string.Compare(Value, "NIL") == 0)
                    {
                        _items.Add(null);
                    }
                    else
                    {
                        _items.Add(Value);
                    }
                    break;
            }

            reader.SkipSpaces();
        }

        // Running out of text inside a nested list means its ")" is missing.
        if (nested)
        {
            throw new ImapException(ImapStrings.ParseError, MailClientExceptionStatus.ParsingError);
        }
    }
}
