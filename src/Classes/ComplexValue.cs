/*
 * Stores named values in a string-keyed dictionary, filled empty or from name/value pairs, and
 * returns a value only when its runtime type matches the requested one.
 */
using System;
using System.Collections.Generic;

namespace MusicManager.Classes
{
    class ComplexValue
    {
        internal Dictionary<string, object> pValues { get; set; }

        internal ComplexValue()
        {
            pValues = new Dictionary<string, object>();
        }
        internal ComplexValue(params NameValuePair[] pairs)
        {
            pValues = new Dictionary<string, object>();

            // The indexer overwrites rather than adds, so pairs ("a",1) and ("a",2) leave "a" = 2.
            foreach (NameValuePair pair in pairs)
                pValues[pair.pName] = pair.pValue;
        }

        internal object TryGetValue(string key, Type type)
        {
            object val;
            // An exact type match is required, so a stored string requested as typeof(object)
            // yields null, like a missing key.
            return pValues.TryGetValue(key, out val)
                ? val.GetType() == type
                ? val
                : null
                : null;
        }
    }

    class NameValuePair
    {
        internal string pName { get; set; }
        internal object pValue { get; set; }

        internal NameValuePair(string name, object value)
        {
            pName = name;
            pValue = value;
        }
    }
}
