using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Zalvavia.YAPP
{
    /// <summary>
    /// Finds objects of a document by path, e.g. "/Catalog/AcroForm", "/Page[0]/Annots",
    /// "/Trailer", or a key path relative to a given object ("/A", "/Contents"). Each step
    /// looks the key up in the current dictionary; "Key[i]" then takes element i of an array.
    /// A missing step gives the null object.
    ///
    /// The key "ActionEx" gives the processed action of an outline item or link annotation:
    /// a dictionary with /Actionkind (the action type; GoTo for a plain /Dest), /Destination
    /// (the explicit destination array, named destinations resolved), /Destname (the name or
    /// string of a named destination), /Destpage (0-based target page: in this document for
    /// GoTo, the number given for GoToR), /Destfile and /DestfileRaw (the target file of GoToR
    /// and Launch, decoded and as stored), /URI and /Next (the processed chained actions).
    /// An item without action or destination gives the none object.
    /// </summary>
    public class PDNavigator
    {
        private readonly PDIDocument _doc;

        internal PDNavigator(PDIDocument doc)
        {
            _doc = doc;
        }

        /// <summary>The object at an absolute path starting with /Catalog, /Trailer, /Info or /Page[n].</summary>
        public PDObject GetObject(string path)
        {
            return GetObject(path, null);
        }

        /// <summary>
        /// The object at <paramref name="path"/>. With <paramref name="start"/> the path is read
        /// from that object; a null or non-dictionary start gives the null object.
        /// </summary>
        public PDObject GetObject(string path, PDObject start)
        {
            if (path == null) return PDObject.NullObject;
            string[] steps = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            PDObject current = start;
            int first = 0;
            if (start == null)
            {
                if (steps.Length == 0) return PDObject.NullObject;
                current = Root(steps[0]);
                first = 1;
            }
            for (int i = first; i < steps.Length && !current.IsNull() && !current.IsNone(); i++)
                current = Step(current, steps[i]);
            return current;
        }

        /// <summary>The indirect object num/gen, or the null object.</summary>
        public PDObject GetObject(int num, int gen)
        {
            return _doc.Resolve(num, gen);
        }

        private static readonly Regex IndexedStep = new Regex(@"^(.*)\[(\d+)\]$");

        private PDObject Root(string step)
        {
            Match m = IndexedStep.Match(step);
            string key = m.Success ? m.Groups[1].Value : step;
            PDObject root;
            switch (key)
            {
                case "Catalog": root = _doc.Catalog; break;
                case "Trailer": root = _doc.Trailer; break;
                case "Info": root = _doc.Trailer.IsDict() ? _doc.Trailer.GetDict().Lookup("Info") : PDObject.NullObject; break;
                case "Page":
                    if (!m.Success) return PDObject.NullObject;
                    int index = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
                    return index < _doc.PageCount ? _doc.GetPage(index) : PDObject.NullObject;
                default: return PDObject.NullObject;
            }
            return m.Success ? Element(root, m.Groups[2].Value) : root;
        }

        private PDObject Step(PDObject current, string step)
        {
            Match m = IndexedStep.Match(step);
            string key = m.Success ? m.Groups[1].Value : step;
            PDObject value;
            if (key == "ActionEx") value = ActionEx(current);
            else
            {
                PDDictionary d = current.GetDict();
                value = d == null ? PDObject.NullObject : d.Lookup(key);
            }
            return m.Success ? Element(value, m.Groups[2].Value) : value;
        }

        private static PDObject Element(PDObject array, string index)
        {
            if (!array.IsArray()) return PDObject.NullObject;
            return array.GetArray().Get(int.Parse(index, CultureInfo.InvariantCulture));
        }

        #region ActionEx

        private PDObject ActionEx(PDObject item)
        {
            PDDictionary d = item.GetDict();
            if (d == null) return PDObject.NoneObject;
            PDObject action = d.Lookup("A");
            if (action.IsDict()) return ProcessAction(action.GetDict(), new HashSet<PDDictionary>());
            PDObject dest = d.Lookup("Dest");
            if (!dest.IsNull())
            {
                var ex = new PDDictionary(_doc);
                ex.Set("Actionkind", PDObject.MakeName("GoTo"));
                LocalDestination(dest, ex);
                return PDObject.MakeDict(ex);
            }
            if (d.Lookup("S").IsName()) return ProcessAction(d, new HashSet<PDDictionary>());
            return PDObject.NoneObject;
        }

        private PDObject ProcessAction(PDDictionary a, HashSet<PDDictionary> seen)
        {
            var ex = new PDDictionary(_doc);
            if (!seen.Add(a) || seen.Count > 64) return PDObject.MakeDict(ex);

            PDObject kind = a.Lookup("S");
            if (kind.IsName()) ex.Set("Actionkind", kind);
            switch (kind.GetName())
            {
                case "GoTo":
                    LocalDestination(a.Lookup("D"), ex);
                    break;
                case "GoToR":
                case "GoToE":
                    TargetFile(a.Lookup("F"), ex);
                    RemoteDestination(a.Lookup("D"), ex);
                    break;
                case "Launch":
                    TargetFile(a.Lookup("F"), ex);
                    if (!ex.Contains("Destfile"))
                    {
                        PDObject win = a.Lookup("Win");
                        if (win.IsDict()) TargetFile(win.GetDict().Lookup("F"), ex);
                    }
                    break;
                case "URI":
                    if (a.Lookup("URI").IsString()) ex.Set("URI", a.Lookup("URI"));
                    break;
                case "Movie":
                    MovieFile(a, ex);
                    break;
            }

            PDObject next = a.Lookup("Next");
            if (next.IsDict() || next.IsArray())
            {
                var list = new PDArray(_doc);
                if (next.IsDict()) list.Add(ProcessAction(next.GetDict(), seen));
                else
                    for (int i = 0; i < next.GetArray().Length; i++)
                    {
                        PDObject n = next.GetArray().Get(i);
                        if (n.IsDict()) list.Add(ProcessAction(n.GetDict(), seen));
                    }
                ex.Set("Next", PDObject.MakeArray(list));
            }
            return PDObject.MakeDict(ex);
        }

        /// <summary>Destination in this document: named destinations are resolved, the page is found.</summary>
        private void LocalDestination(PDObject dest, PDDictionary ex)
        {
            PDObject resolved = dest;
            if (dest.IsName() || dest.IsString())
            {
                ex.Set("Destname", dest);
                resolved = _doc.LookupNamedDestination(dest.IsName() ? dest.GetName() : dest.GetUnicodeString());
            }
            PDObject arr = PDIDocument.ExplicitDestination(resolved);
            if (arr.IsArray()) ex.Set("Destination", arr);
            int page = _doc.PageIndexOfDestination(arr);
            if (page >= 0) ex.Set("Destpage", PDObject.MakeInt(page));
        }

        /// <summary>Destination in another document: only a page number or a name can be known.</summary>
        private static void RemoteDestination(PDObject dest, PDDictionary ex)
        {
            if (dest.IsName() || dest.IsString())
            {
                ex.Set("Destname", dest);
                return;
            }
            if (!dest.IsArray()) return;
            ex.Set("Destination", dest);
            if (dest.GetArray().Length > 0 && dest.GetArray().Get(0).IsInt())
                ex.Set("Destpage", dest.GetArray().Get(0));
        }

        /// <summary>
        /// Target file of a file specification: a string, or a dictionary whose /UF (else /F,
        /// /Unix, /DOS, /Mac) names the file. /DestfileRaw keeps the /F byte string.
        /// </summary>
        private static void TargetFile(PDObject spec, PDDictionary ex)
        {
            if (spec.IsString())
            {
                ex.Set("Destfile", spec);
                ex.Set("DestfileRaw", spec);
                return;
            }
            PDDictionary d = spec.GetDict();
            if (d == null) return;
            PDObject raw = PDObject.NullObject;
            foreach (string key in new[] { "F", "Unix", "DOS", "Mac" })
                if (raw.IsNull() && d.Lookup(key).IsString()) raw = d.Lookup(key);
            PDObject file = d.Lookup("UF").IsString() ? d.Lookup("UF") : raw;
            if (!file.IsNull()) ex.Set("Destfile", file);
            if (!raw.IsNull()) ex.Set("DestfileRaw", raw);
        }

        /// <summary>The movie file of a Movie action, through its movie annotation.</summary>
        private void MovieFile(PDDictionary a, PDDictionary ex)
        {
            PDObject annot = a.Lookup("Annotation");
            if (annot.IsDict())
            {
                PDObject movie = annot.GetDict().Lookup("Movie");
                if (movie.IsDict())
                {
                    var tmp = new PDDictionary(_doc);
                    TargetFile(movie.GetDict().Lookup("F"), tmp);
                    if (tmp.Contains("Destfile")) ex.Set("URI", tmp.LookupNF("Destfile"));
                }
            }
        }

        #endregion
    }
}
