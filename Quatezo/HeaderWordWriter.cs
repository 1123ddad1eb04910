/*
 * Writes header text as a bare word, a quoted string, or RFC 2047 encoded words. WriteWord decides
 * which form to use from the text and the line limit. The line limit comes from the writer when it
 * is a HeaderWriter, which also supplies the charset and column to WriteEncodedWords.
 */
using Quatezo;
using System;
using System.IO;
namespace Quatezo {
    internal abstract class HeaderWordWriter
    {
        /// <summary>
        /// Writes a header word as plain text, a quoted string or encoded words. The line limit
        /// comes from an HeaderWriter writer; any other writer has no limit.
        /// </summary>
        public static void WriteWord(TextWriter writer, string text, bool ignoreSpecials, bool alwaysQuote) {
            HeaderWriter headerWriter = writer as HeaderWriter;
            int maxLineLength;
            if (headerWriter == null) {
                maxLineLength = Int32.MaxValue;
            }
            else {
                maxLineLength = headerWriter.MaxLineLength;
            }
            bool encode = true;
            // Text longer than the limit minus 10 skips the scan with encode still true, so it is
            // always encoded. With a limit of 78, only texts of up to 68 characters can stay plain
            // or quoted.
            if (text.Length <= maxLineLength - 10) {
                encode = false;
                bool needsQuotes = alwaysQuote;
                for (int i = 0; i < text.Length; i++) {
                    // Any character above 127 forces encoding and ends the scan.
                    if (text[i] > 127) {
                        encode = true;
                        break;
                    }
                    // Spaces never force quoting. When ignoreSpecials is set, no character does;
                    // only alwaysQuote can then ask for quotes.
                    if (!ignoreSpecials && text[i] != ' ') {
                        needsQuotes = needsQuotes || !PString.IsAtomCharacter(text[i]);
                    }
                }
                if (needsQuotes && !encode) {
                    // Quoting adds two characters and needs room below the limit minus 30; with a
                    // limit of 78, quoted output is used only for texts of up to 46 characters.
                    // Longer texts that need quoting are encoded instead.
                    if (text.Length + 2 <= maxLineLength - 30) {
                        writer.Write(MimeUtils.Quote(text, '"', '"'));
                        return;
                    }
                    encode = true;
                }
            }
            // Plain text containing "=?" is still encoded, because otherwise it would read as the
            // start of an encoded word.
            if (encode || text.IndexOf("=?") >= 0) {
                WriteEncodedWords(writer, headerWriter, text);
                return;
            }
            writer.Write(text);
        }

        /// <summary>
        /// Uses the charset returned by MimeUtils.SelectEncoding and picks B or Q, whichever is
        /// shorter. A tie picks Q.
        /// </summary>
        public static void WriteEncodedWords(TextWriter writer, HeaderWriter headerWriter, string text) {
            byte[] bytes;
            System.Text.Encoding encoding;
            if (headerWriter != null) {
                encoding = headerWriter.Charset;
            }
            else {
                encoding = null;
            }
            // Falls back to a null preferred charset when the writer is not a HeaderWriter, and
            // leaves the selection to SelectEncoding.
            encoding = MimeUtils.SelectEncoding(encoding, null, text, out bytes);
            string charsetName = encoding.WebName.ToLower(
                System.Globalization.CultureInfo.InvariantCulture);
            string base64 = Convert.ToBase64String(bytes, 0, bytes.Length);
            string quotedPrintable = MimeUtils.EncodeQ(bytes, 0, bytes.Length);
            string encodingName, encodedText;
            bool isQEncoding;
            if (base64.Length < quotedPrintable.Length) {
                encodingName = "B";
                encodedText = base64;
                isQEncoding = false;
            }
            else {
                encodingName = "Q";
                encodedText = quotedPrintable;
                isQEncoding = true;
            }
            {
                int end;
                for (int start = 0; start < encodedText.Length; start = end) {
                    end = start;
                    writer.Write("=?");
                    writer.Write(charsetName);
                    writer.Write("?");
                    writer.Write(encodingName);
                    writer.Write("?");
                    // Without a HeaderWriter there is no column to track, so the whole text goes
                    // into one encoded word.
                    if (headerWriter == null) {
                        writer.Write(encodedText);
                        writer.Write("?=");
                        return;
                    }
                    // Each word takes at least one unit, and escapes are never split: a Q "=XX"
                    // escape moves 3 characters, and B moves in 4-character groups. Growth stops
                    // once column plus length plus 2 for "?=" would reach the limit. Example: at
                    // column 60 with limit 76, a B word grows 4, 8, 12, 16 and stops at 16, since
                    // 60+16+2 is not below 76.
                    do {
                        if (isQEncoding) {
                            if (encodedText[end] == '=') {
                                end += 3;
                            }
                            else {
                                end++;
                            }
                        }
                        else {
                            end += 4;
                        }
                    }
                    while (end < encodedText.Length && (headerWriter == null || headerWriter.Column + end - start + 2 < headerWriter.MaxLineLength));
                    // The last B group or Q escape can step past the end, so end is clamped before
                    // the substring is taken.
                    if (end > encodedText.Length) {
                        end = encodedText.Length;
                    }
                    writer.Write(encodedText.Substring(start, end - start));
                    writer.Write("?=");
                    if (end < encodedText.Length) {
                        // Encoded words after the first are separated by a single space.
                        writer.Write(' ');
                    }
                }
            }
        }
    }
}
