/*
 * Adds UnescapeXML, which turns the five predefined XML entities back into characters through
 * chained replacements. Null or empty input is returned unchanged, and numeric character
 * references are left as they are.
 */
using UnityEngine;

public static class StringExtensions {
    public static string UnescapeXML( this string s ){
        if(string.IsNullOrEmpty(s)) return s;
        string returnString = s;
        returnString = returnString.Replace( "&apos;", "'" );
        returnString = returnString.Replace( "&quot;", "\"" );
        returnString = returnString.Replace( "&gt;", ">" );
        returnString = returnString.Replace( "&lt;", "<" );
        // &amp; is replaced last, so "&amp;lt;" becomes "&lt;" rather than "<".
        returnString = returnString.Replace( "&amp;", "&" );
        return returnString;
    }
}
