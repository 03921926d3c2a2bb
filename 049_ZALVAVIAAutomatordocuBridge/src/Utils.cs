using System;
using System.Reflection;

namespace ZALVAVIA.Automator.docuBridge
{
    public static class Utils
    {
        /// <summary>
        /// Same as GetPropertyValue except it returns null if an exception is encountered.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="propertyPath"></param>
        /// <returns></returns>
        public static object TryGetPropertyValue(object o, string propertyPath)
        {
            object propertyValue = null;

            // All exceptions are swallowed, so null can mean a missing property, a null value, or
            // a failure.
            try
            {
                propertyValue = GetPropertyValue(o, propertyPath);
            }
            catch { }

            return propertyValue;
        }

        /// <summary>
        /// Gets the property value of object <b>o</b> defined by the property path, e.g. 
        /// "GlobalData.ScannerData.Scanner.DriverManager.Version".
        /// </summary>
        /// <param name="o">obj containing a property</param>
        /// <param name="propertyPath">path to the property value, e.g. "GlobalData.ScannerData.Scanner.DriverManager.Version"</param>
        /// <returns></returns>
        public static object GetPropertyValue(object o, string propertyPath)
        {
            // A null path throws here. An empty path gives one empty segment, which matches no
            // property, so the result is null. A dot inside brackets also splits the path, so an
            // index cannot contain '.'.
            string[] properties = propertyPath.Split(new char[] { '.' });

            for (int i = 0; i < properties.Length; i++)
            {
                string propertyName = properties[i];

                object[] indices = null;

                int idxStart = propertyName.IndexOf("[");
                if (idxStart >= 0)
                {
                    // Everything from the first '[' onward becomes one string index with all
                    // brackets removed. For example, "Items[Name]" reads Items["Name"], and
                    // "A[1][2]" reads A with index "12". The index is always passed as a string,
                    // so an indexer that takes another type makes GetValue throw.
                    string idxName = propertyName.Substring(idxStart);
                    idxName = idxName.Replace("[", "");
                    idxName = idxName.Replace("]", "");

                    indices = new object[] { idxName };

                    propertyName = propertyName.Substring(0, idxStart);
                }

                PropertyInfo pi = GetPropertyInfo(o, propertyName);
                
                if (pi == null)
                    return null;

                o = pi.GetValue(o, indices);

                if (o == null)
                    return null;

                if (i == properties.Length - 1)
                    return o;
            }

            return null;
        }

        /// <summary>
        /// Gets the property info which includes behavioral information about an object property.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public static PropertyInfo GetPropertyInfo(object o, string propertyName)
        {
            // A null o throws here.
            Type t = o.GetType();

            PropertyInfo pi = null;

            // GetProperty on a derived type does not return private properties declared on a base
            // type, so the loop walks up the base types. A name that matches more than once, for
            // example two names that differ only by case, throws AmbiguousMatchException.
            while (t != null && pi == null)
            {
                pi = t.GetProperty(propertyName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                t = t.BaseType;
            }

            return pi;
        }
    }
}
