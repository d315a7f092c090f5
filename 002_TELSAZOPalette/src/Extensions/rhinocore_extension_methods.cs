/*
 * Extension helpers for viewports and strings: naming and colouring a per-viewport layer,
 * replacing characters outside a whitelist, and turning a wildcard pattern into an anchored
 * regular expression.
 */
using Rhino.DocObjects.Tables;
using System;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;

namespace TELSAZO.Palette.Extensions
{
    public static class RhinoViewport_ExtensionMethods
    {
        public static Rhino.DocObjects.Layer GetAssociatedTemporaryLayer(this Rhino.Display.RhinoViewport rv, Rhino.RhinoDoc doc, Color plot_colour)
        {
            string vp_layer_name = rv.GetAssociatedTemporaryLayerName();
            var vp_layer = doc.Layers.GetPersistentLayer(vp_layer_name, false);
            // The plot colour is written on every call, so the layer keeps the colour passed by
            // the latest caller.
            vp_layer.PlotColor = plot_colour;

            return vp_layer;
        }

        public static string GetAssociatedTemporaryLayerName(this Rhino.Display.RhinoViewport rv)
        {
            // The name joins the viewport id and the viewport name, so an id followed by "Top"
            // gives "<id> - Top"; the id keeps the names distinct when viewports share a name.
            var vp_layer_name = $"{rv.Id.ToString()} - {rv.Name}";
            return vp_layer_name;
        }
    }

    public static class String_ExtensionMethods
    {
        public static string ToAlphanumericString(this string filename)
        {
            return ToWhitelistSafeString(filename, "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789");
        }

        public static string ToFileNameSafeString(this string filename)
        {
            return ToWhitelistSafeString(filename, " abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ._&^[]\'0123456789");
        }

        public static string ToWildCardPattern(this string pattern)
        {
            // Empty input throws as well, also with ArgumentNullException.
            if (string.IsNullOrEmpty(pattern))
                throw new ArgumentNullException("pattern");

            // Regex.Escape turns ? and * into \? and \*, which then become . and .*. A
            // user-escaped \? or \* is first parked as ?? or ** and then restored as a literal. So
            // "*.txt" becomes ^.*\.txt$, and a\* matches only the text a*.
            return "^" + Regex.Escape(pattern).
                            Replace(@"\\\?", "??").
                            Replace(@"\?", ".").
                            Replace("??", @"\?").
                            Replace(@"\\\*", "**").
                            Replace(@"\*", ".*").
                            Replace("**", @"\*") + "$";
        }

        static string ToWhitelistSafeString(this string filename, string whitelist)
        {
            if (filename == null)
                return null;

            // The loop walks the original string while filename is reassigned, and each Replace
            // swaps every occurrence of that character, so "a/b:c" becomes "a-b-c".
            foreach (char c in filename)
            {
                if (!whitelist.Contains(c))
                {
                    filename = filename.Replace(c, '-');
                }
            }

            return filename;
        }
    }
}
