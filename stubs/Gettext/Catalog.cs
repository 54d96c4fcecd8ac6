// Stand-in for GNU.Gettext: a .po catalog parser (msgctxt, msgid, msgid_plural, msgstr[n], continued lines, C escapes) with lookup by msgid and context.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GNU.Gettext
{
    /// <summary>One message of a catalog: its msgid, optional context and plural id, and the translated forms.</summary>
    public class CatalogEntry
    {
        public string String { get; internal set; }
        public string PluralString { get; internal set; }
        public string Context { get; internal set; }
        public List<string> Translations { get; private set; }

        public CatalogEntry()
        {
            Translations = new List<string>();
        }

        /// <summary>The index-th msgstr form (0 = msgstr or msgstr[0]); throws ArgumentOutOfRangeException when absent.</summary>
        public string GetTranslation(int index)
        {
            return Translations[index];
        }
    }

    /// <summary>The entries of one or more loaded .po files, keyed by context and msgid.</summary>
    public class Catalog
    {
        private readonly Dictionary<string, CatalogEntry> entries = new Dictionary<string, CatalogEntry>();

        /// <summary>Language from the header, else the loaded file's name without extension.</summary>
        public string LocaleCode { get; private set; }


        /// <summary>The entry with that msgid and context (null = no msgctxt), or null.</summary>
        public CatalogEntry FindItem(string msgID, string msgContext)
        {
            if (msgID == null) return null;
            CatalogEntry entry;
            return entries.TryGetValue(Key(msgID, msgContext), out entry) ? entry : null;
        }

        /// <summary>Parses .po text (UTF-8) from the stream; later duplicates replace earlier entries.</summary>
        public void Load(Stream stream, string fileName)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            string language = null;
            StringBuilder target = null; // receives continued "..." lines
            var forms = new SortedDictionary<int, StringBuilder>();
            StringBuilder ctxt = null, id = null, plural = null;

            Action flush = () =>
            {
                if (id != null)
                {
                    var current = new CatalogEntry
                    {
                        String = id.ToString(),
                        Context = ctxt == null ? null : ctxt.ToString(),
                        PluralString = plural == null ? null : plural.ToString(),
                    };
                    int max = -1;
                    foreach (int k in forms.Keys) max = Math.Max(max, k);
                    for (int i = 0; i <= max; i++)
                    {
                        StringBuilder sb;
                        current.Translations.Add(forms.TryGetValue(i, out sb) ? sb.ToString() : "");
                    }
                    if (current.String.Length == 0 && current.Context == null && current.Translations.Count > 0)
                        language = HeaderValue(current.Translations[0], "Language") ?? language;
                    entries[Key(current.String, current.Context)] = current;
                }
                ctxt = id = plural = null;
                forms.Clear();
                target = null;
            };

            using (var reader = new StreamReader(stream, new UTF8Encoding(false), true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line[0] == '#') continue;
                    if (line[0] == '"')
                    {
                        if (target != null) target.Append(Unquote(line));
                        continue;
                    }
                    int sp = 0;
                    while (sp < line.Length && !char.IsWhiteSpace(line[sp]) && line[sp] != '"') sp++;
                    string keyword = line.Substring(0, sp);
                    string value = Unquote(line.Substring(sp));
                    if (keyword == "msgctxt")
                    {
                        flush();
                        target = ctxt = new StringBuilder(value);
                    }
                    else if (keyword == "msgid")
                    {
                        if (id != null) flush();
                        target = id = new StringBuilder(value);
                    }
                    else if (keyword == "msgid_plural")
                    {
                        target = plural = new StringBuilder(value);
                    }
                    else if (keyword == "msgstr" || keyword.StartsWith("msgstr[", StringComparison.Ordinal))
                    {
                        int form = 0;
                        if (keyword != "msgstr")
                        {
                            string n = keyword.Substring(7).TrimEnd(']');
                            if (!int.TryParse(n, out form) || form < 0) throw new FormatException("Bad plural index in " + fileName + ": " + line);
                        }
                        target = forms[form] = new StringBuilder(value);
                    }
                    else
                    {
                        target = null; // unknown keyword: ignore it and its continuations
                    }
                }
            }
            flush();

            LocaleCode = !string.IsNullOrWhiteSpace(language)
                ? language.Trim()
                : Path.GetFileNameWithoutExtension(fileName ?? "");
        }

        private static string Key(string msgID, string msgContext)
        {
            return msgContext == null ? msgID : msgContext + "\u0004" + msgID;
        }

        private static string HeaderValue(string header, string name)
        {
            foreach (string raw in header.Split('\n'))
            {
                int colon = raw.IndexOf(':');
                if (colon > 0 && raw.Substring(0, colon).Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
                    return raw.Substring(colon + 1).Trim();
            }
            return null;
        }

        // Text between the first and last double quote, with C escapes resolved.
        private static string Unquote(string s)
        {
            int start = s.IndexOf('"');
            int end = s.LastIndexOf('"');
            if (start < 0 || end <= start) return "";
            var sb = new StringBuilder(end - start);
            for (int i = start + 1; i < end; i++)
            {
                char c = s[i];
                if (c != '\\' || i + 1 >= end) { sb.Append(c); continue; }
                char e = s[++i];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 't': sb.Append('\t'); break;
                    case 'r': sb.Append('\r'); break;
                    case 'a': sb.Append('\a'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'v': sb.Append('\v'); break;
                    case '"': sb.Append('"'); break;
                    case '\\': sb.Append('\\'); break;
                    default: sb.Append(e); break;
                }
            }
            return sb.ToString();
        }
    }
}
