/*
 * Settings are read lazily from the file into a static dictionary the first time Properties is
 * touched. Every SaveProperty updates that dictionary and then rewrites the whole file from it, so
 * the cache and the file stay in step as long as only this class writes the file. GetProperty and
 * GetIntProperty fall back to the caller's default when a key is missing, and the int form also
 * falls back when the value doesn't parse. ShowError reports only one level of inner exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// Settings store and error box shared by the SAML demos (this file is compiled into each demo). The settings
/// live in a per-user file, one per program: ApplicationData\&lt;program&gt;\settings.txt, a line "key=value" each.
/// </summary>
internal static class Util
{
    /// <summary>
    /// Holds null until the first read, so setting it back to null forces a reload from the file on
    /// the next access.
    /// </summary>
    private static Dictionary<string, string> _properties;

    private static string SettingsFile
    {
        get
        {
            // The assembly name keeps each demo that compiles this file in its own folder.
            string program = typeof(Util).Assembly.GetName().Name;
            return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), program), "settings.txt");
        }
    }

    private static Dictionary<string, string> Properties
    {
        get
        {
            if (_properties == null)
            {
                _properties = new Dictionary<string, string>();
                if (File.Exists(SettingsFile))
                {
                    foreach (string line in File.ReadAllLines(SettingsFile))
                    {
                        int separator = line.IndexOf('=');
                        // A value of 0 or below skips lines with no '=' and lines with an empty
                        // key. A key that appears again overwrites the earlier one, and the value
                        // keeps everything after the first '=': "a=b=c" gives key "a" and value
                        // "b=c".
                        if (separator > 0)
                        {
                            _properties[line.Substring(0, separator)] = line.Substring(separator + 1);
                        }
                    }
                }
            }
            return _properties;
        }
    }

    public static object GetProperty(string key, object defaultValue)
    {
        string value;
        return Properties.TryGetValue(key, out value) ? value : defaultValue;
    }

    public static int GetIntProperty(string key, int defaultValue)
    {
        int value;
        // A missing key gives null, which makes TryParse fail, so the default is returned.
        return int.TryParse(GetProperty(key, null) as string, out value) ? value : defaultValue;
    }

    public static void SaveProperty(string key, object value)
    {
        Properties[key] = Convert.ToString(value);
        List<string> lines = new List<string>();
        foreach (KeyValuePair<string, string> property in Properties)
        {
            lines.Add(property.Key + "=" + property.Value);
        }
        // Only needed on the first save; CreateDirectory does nothing when the folder already
        // exists.
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
        File.WriteAllLines(SettingsFile, lines.ToArray());
    }

    public static void ShowError(Exception exc)
    {
        // As the forms' own ShowError: the inner exception's message when there is one.
        string errorMessage = string.Format(null, "An error occurred: {0}", exc.InnerException == null ? exc.Message : exc.InnerException.Message);
        MessageBox.Show(errorMessage, "Error");
    }
}
