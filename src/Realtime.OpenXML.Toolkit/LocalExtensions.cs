/*
 * Joins the strings a selector makes from each item of a sequence, with or without a separator.
 * Also parses an Open XML part's XML once and keeps the resulting XDocument on the part as an
 * annotation, so later calls on the same part get that same object back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using System.IO;
using System.Xml;

namespace Realtime.OpenXML.Toolkit
{

    public static class LocalExtensions
    {
        public static string StringConcatenate<T>(this IEnumerable<T> source,
         Func<T, string> func)
        {
            var sb = new StringBuilder();
            foreach (T item in source)
                sb.Append(func(item));
            return sb.ToString();
        }

        public static string StringConcatenate<T>(this IEnumerable<T> source,
         Func<T, string> func, string separator)
        {
            StringBuilder sb = new StringBuilder();
            foreach (T item in source)
                sb.Append(func(item)).Append(separator);
            // Trims the trailing separator; for items a and b with separator ", " the builder
            // holds "a, b, " and loses its last two characters. An empty source gives an empty
            // string.
            if (sb.Length > 0)
                sb.Length -= separator.Length;
            return sb.ToString();
        }
        public static XDocument GetXDocument(this OpenXmlPart part)
        {
            // A document cached by an earlier call is returned as is; the part's stream is not
            // read again.
            XDocument xdoc = part.Annotation<XDocument>();
            if (xdoc != null)
                return xdoc;
            using (StreamReader sr = new StreamReader(part.GetStream()))
            using (XmlReader xr = XmlReader.Create(sr))
                xdoc = XDocument.Load(xr);
            part.AddAnnotation(xdoc);
            return xdoc;
        }

    }
}
