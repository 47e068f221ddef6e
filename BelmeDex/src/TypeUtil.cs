/*
 * Small extension helpers: lenient type conversion, a null-safe non-empty test and PNG-to-data-URI
 * encoding of an image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace BelmeDex
{
    public static class TypeUtil
    {

        /// <summary>
        /// Never throws on a failed conversion; it returns default(T) instead.
        /// </summary>
        public static T As<T>(this object obj)
        {
            Type t = typeof(T);
            if (t == typeof(string))
            {
                // obj + "" turns null into an empty string, so a string result is never null.
                return (T)System.Convert.ChangeType(obj + "", t);
            }
            try
            {
                // Guid is matched by type name and parsed from ToString(); a null obj throws here
                // and ends up as default(T).
                if (t.Name.ToLower() == "guid") return (T)(object)new Guid(obj.ToString());
                else if (obj is IConvertible) return (T)System.Convert.ChangeType(obj, t);
                else if (obj == null) return default(T);
                else return (T)obj;
            }
            catch (Exception ex)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Null and empty both give false. Only sequences of reference types bind to
        /// IEnumerable&lt;object&gt;, so a List&lt;string&gt; works but a List&lt;int&gt; does not.
        /// </summary>
        public static bool HasItem(this System.Collections.Generic.IEnumerable<object> list)
        {
            if (list != null && list.Any()) return true;
            return false;
        }

        public static string ImageToBase64(Image img)
        {
            string dataUri = "";
            using (MemoryStream ms = new MemoryStream())
            {
                // img为Image对象
                img.Save(ms, ImageFormat.Png);
                Byte[] imageBytes = new Byte[ms.Length];
                ms.Position = 0;
                ms.Read(imageBytes, 0, (Int32)ms.Length);
                ms.Close();
                // The result is a complete data URI with a PNG media type prefix, ready to use as
                // an image source.
                dataUri = "data:image/png;base64," + Convert.ToBase64String(imageBytes);
            }
            return dataUri;
        }
    }
}
