/*
 * Returns the document's page views whose processing mode is Full, PdfExportOnly or ComposeOnly,
 * in the order GetPageViews yields them. Page views in any other mode are left out, and a document
 * without layouts gives an empty array.
 */
using Rhino.DocObjects.Tables;
using System.Collections.Generic;
using System.Linq;
using static TELSAZO.Palette.Extensions.RhinoPageView_ExtensionMethods;

namespace TELSAZO.Palette.Extensions
{
    public static class ViewTable_ExtensionMethods
    {
        public static Rhino.Display.RhinoPageView[] GetPaletteRhinoPageViews(this Rhino.DocObjects.Tables.ViewTable vt)
        {
            var palette_pvs = new List<Rhino.Display.RhinoPageView>();
            foreach (var pv in vt.GetPageViews())
            {
                var mode = pv.GetProcessingMode();
                if (mode == ProcessingMode.Full || mode == ProcessingMode.PdfExportOnly || mode == ProcessingMode.ComposeOnly)
                {
                    palette_pvs.Add(pv);
                }
            }
            return palette_pvs.ToArray();
        }
    }
}
