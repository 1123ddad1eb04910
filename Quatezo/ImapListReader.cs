/*
 * Walks an IMAP response string with a single position that each read method moves forward.
 * ImapList picks a method by peeking at Current and skips spaces between items. Every malformed
 * input is reported as an ImapException with ParsingError status.
 */
using Quatezo.Net.Mail;
using System;

class ImapListReader
{
    private readonly string _text;
    private int _position = 0;

    public ImapListReader(string text)
    {
        _text = text;
    }

    /// <summary>
    /// Not bounds-checked: at the end of the text the string indexer throws, so callers test IsEnd
    /// first.
    /// </summary>
    public char Current
    {
        get { return _text[_position]; }
    }

    /// <summary>
    /// Refuses to move past the end instead of letting the position run beyond the text.
    /// </summary>
    public void MoveNext()
    {
        if (IsEnd)
        {
            throw new ImapException(ImapStrings.ParseError, MailClientExceptionStatus.ParsingError);
        }

        ++_position;
    }

    /// <summary>
    /// Expects the reader on the opening quote, which it skips without checking, and leaves it just
    /// after the closing quote. A backslash takes the next character literally, so a\"b becomes
    /// a"b; a missing closing quote is a parse error.
    /// </summary>
    public string ReadQuotedString()
    {
        int Index = _position + 1;
        System.Text.StringBuilder Builder = new System.Text.StringBuilder();

        while (true)
        {
            if (Index >= _text.Length)
            {
                throw new ImapException(ImapStrings.ParseError, MailClientExceptionStatus.ParsingError);
            }

            switch (_text[Index])
            {
                case '"':
                    _position = Index + 1;
                    return Builder.ToString();
                case '\\':
                    // A backslash as the last character has nothing to escape.
                    if (_text.Length <= Index + 1)
                    {
                        throw new ImapException(ImapStrings.ParseError, MailClientExceptionStatus.ParsingError);
                    }

                    Builder.Append(_text[Index + 1]);
                    ++Index;
                    break;
                default:
                    Builder.Append(_text[Index]);
                    break;
            }

            ++Index;
        }
    }

    /// <summary>
    /// Consumes digits using char.IsNumber, which also accepts Unicode number characters beyond
    /// 0-9, and parses them with -1 as the fallback that ReadLiteralLength rejects.
    /// </summary>
    private int ReadNumber()
    {
        int Index;

        for (Index = _position; Index < _text.Length && char.IsNumber(_text, Index); ++Index)
        {
        }

        int Result = ImapUtils.ParseInt(_text.Substring(_position, Index - _position), -1);
        _position = Index;

        return Result;
    }

    public bool IsEnd
    {
        get { return _position >= _text.Length; }
    }

    /// <summary>
    /// Only the space character is skipped; tabs and other whitespace are left in place.
    /// </summary>
    public void SkipSpaces()
    {
        while (_position < _text.Length)
        {
            if (_text[_position] != ' ')
            {
                return;
            }

            ++_position;

            if (_position >= _text.Length)
            {
                return;
            }
        }
    }

    /// <summary>
    /// Expects the reader on "{" and returns the number before "}", leaving the reader after it:
    /// "{12}" gives 12. Text ending after "{", a missing "}" or a negative result are parse errors.
    /// </summary>
    public int ReadLiteralLength()
    {
        ++_position;

        if (_position >= _text.Length)
        {
            throw new ImapException(ImapStrings.ParseError, MailClientExceptionStatus.ParsingError);
        }

        int Result = ReadNumber();

        if (_position >= _text.Length)
        {
            throw new ImapException(ImapStrings.ParseError, MailClientExceptionStatus.ParsingError);
        }

        if (_text[_position] != '}')
        {
            throw new ImapException(ImapStrings.ParseError, MailClientExceptionStatus.ParsingError);
        }

        ++_position;

        if (Result < 0)
        {
            throw new ImapException(ImapStrings.ParseError, MailClientExceptionStatus.ParsingError);
        }

        return Result;
    }

    /// <summary>
    /// Reads up to the next space, "(", ")" or "{", or to the end of the text; a quote does not end
    /// an atom. In ImapList it is reached only when Current is none of these, so at least one
    /// character is consumed.
    /// </summary>
    public string ReadAtom()
    {
        int Index = _text.IndexOfAny(new[] { ' ', ')', '{', '(' }, _position);

        if (Index < 0)
        {
            Index = _text.Length;
        }

        string Result = _text.Substring(_position, Index - _position);
        _position = Index;

        return Result;
    }
}
