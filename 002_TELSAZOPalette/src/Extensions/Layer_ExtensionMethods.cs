/*
 * Per-layer helpers keep per-layout and per-viewport export state in each layer's UserDictionary,
 * turn that state and Rhino's per-viewport visibility into UI icons, and find or create a
 * companion layer whose full path is the layer's path plus a fixed suffix. The inferred checks
 * climb the parent chain through doc.Layers.FindId, so a layer's effective state depends on its
 * ancestors. File names are derived from the layer Id, and the Photoshop name prefixes the full
 * path with a stored setting.
 */
using System;
using System.IO;

using Rhino;
using Rhino.DocObjects;

using TELSAZO.Palette.Data;
using Eto.Drawing;

namespace TELSAZO.Palette.Extensions
{
    public static class Layer_ExtensionMethods
    {
        public static Layer GetTwin(this Layer layer, RhinoDoc doc, bool create)
        {
            // The twin is looked up by full path only, so a twin that was renamed or moved under
            // another parent is no longer found, and with create set another layer is added.
            var full_path = layer.FullPath + SettingDefaults.SEPARATOR + SettingDefaults.HATCH_LAYER_TWIN_SUFFIX;

            var index = doc.Layers.FindByFullPath(full_path, -1);

            if (index == -1)
            {
                // With create set, the twin is added to the document beside the layer, under the
                // same parent, so it is found by its full path from then on.
                return create ? doc.Layers.FindIndex(doc.Layers.Add(new Layer() { Name = layer.Name + SettingDefaults.SEPARATOR + SettingDefaults.HATCH_LAYER_TWIN_SUFFIX, ParentLayerId = layer.ParentLayerId })) : null;
            }
            else
            {
                return doc.Layers.FindIndex(index);
            }
        }

        /// <summary>
        /// A layer with no entry for this layout reports Hatch, the default of the dictionary
        /// getter.
        /// </summary>
        public static LayerExportMode GetExportModeByLayoutId(this Layer layer, Guid layout_id)
        {
            return layer.UserDictionary.GetLayerExportModeByLayoutId(layout_id);
        }

        public static void SetExportModeByLayoutId(this Layer layer, Guid layout_id, LayerExportMode value)
        {
            layer.UserDictionary.SetLayerExportModeByLayoutId(layout_id, value);
        }

        /// <summary>
        /// With enabled false the disabled variants are returned; any mode other than Hatch or
        /// Verbatim gets no icon.
        /// </summary>
        internal static Icon GetLayerExportModeByLayoutIdIcon(this Layer layer, Guid layout_id, bool enabled)
        {
            if (enabled)
            {
                switch (layer.GetExportModeByLayoutId(layout_id))
                {
                    case LayerExportMode.Hatch: return AssemblyIcons.LayerExportModeVerbatimOnIcon;
                    case LayerExportMode.Verbatim: return AssemblyIcons.LayerExportModeVerbatimOffIcon;
                    default: return null;
                }
            }
            else
            {
                switch (layer.GetExportModeByLayoutId(layout_id))
                {
                    case LayerExportMode.Hatch: return AssemblyIcons.LayerExportModeVerbatimOnDisabledIcon;
                    case LayerExportMode.Verbatim: return AssemblyIcons.LayerExportModeVerbatimOffDisabledIcon;
                    default: return null;
                }
            }
        }



        /// <summary>
        /// Current visibility in the viewport wins; otherwise persistent visibility gives the
        /// partial bulb, and only when both are false is the bulb shown off.
        /// </summary>
        internal static Icon GetLayerPerViewportVisibilityIcon(this Layer layer, Guid viewport_id)
        {
            if (layer.PerViewportIsVisible(viewport_id))
            {
                return AssemblyIcons.LightbulbOn;
            }
            else if (layer.PerViewportPersistentVisibility(viewport_id))
            {
                return AssemblyIcons.LightbulbPartialOnOff;
            }
            else
            {
                return AssemblyIcons.LightbulbOff;
            }
        }

        internal static Icon GetPerViewportExportIcon(this Layer layer, Guid viewport_id)
        {
            if (!layer.PerViewportExport(viewport_id))
            {
                return AssemblyIcons.LightbulbOff;
            }
            else
            {
                return AssemblyIcons.LightBulbGreenOn;
            }
        }

        public static bool PerViewportExportInferred(this Layer layer, Guid viewport_id, RhinoDoc doc)
        {
            // returns true when this layer is the same as or has a parent hierarchy that has per viewport export visibility for the given viewport id

            if (layer == null)
            {
                return false;
            }

            // test this layer and all ancestor layers

            for (var l = layer; l != null; l = doc.Layers.FindId(l.ParentLayerId))
            {
                // FindId returning null for the topmost layer's parent ends the walk; any layer on
                // the way up with export off for this viewport makes the whole answer false.
                if (!l.PerViewportExport(viewport_id))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool PerViewportVisibleInferred(this Layer layer, Guid viewport_id, RhinoDoc doc)
        {
            // returns true when none of this layers ancestor layers is hidden in the given viewport id

            if (layer == null)
            {
                return false;
            }

            // test this layers parent and all ancestor layers

            for (var l = doc.Layers.FindId(layer.ParentLayerId); l != null; l = doc.Layers.FindId(l.ParentLayerId))
            {
                // Unlike PerViewportExportInferred, the walk starts at the parent, so the layer's
                // own visibility is not tested and a top-level layer always returns true.
                if (!l.PerViewportIsVisible(viewport_id))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool PerViewportExport(this Layer layer, Guid viewport_id)
        {
            var partial_key = string.Format("{0}:{1}", SettingKeys.PER_VIEWPORT_EXPORT_PARTIAL_KEY, viewport_id);

            // Export defaults to true, so a layer with no entry for the viewport is exported until
            // SetPerViewportExport stores false.
            var value = true;

            if (layer.UserDictionary.ContainsKey(partial_key))
            {
                layer.UserDictionary.TryGetBool(partial_key, out value);

                return value;
            }
            else
            {
                return value;
            }
        }
        public static void SetPerViewportExport(this Layer layer, Guid viewport_id, bool visible)
        {
            var partial_key = string.Format("{0}:{1}", SettingKeys.PER_VIEWPORT_EXPORT_PARTIAL_KEY, viewport_id);

            layer.UserDictionary.Set(partial_key, visible);
        }

        public static String GetUniqueLayerFileName(this Layer layer)
        {
            // A layer without an Id gets no name; otherwise the name depends only on the Id, so it
            // survives renames and differs between layers.
            if (!layer.HasId) {
              return null;
            }

            return string.Format("telsazo-layer-{0}.pdf", layer.Id);
        }

        public static String GetUniqueLayerFilePath(this Layer layer, String path)
        {
            if (!layer.HasId)
            {
                return null;
            }

            // The HasId check above keeps a null name from GetUniqueLayerFileName out of
            // Path.Combine.
            return Path.Combine(path, GetUniqueLayerFileName(layer));
        }

        public static string GetPhotoshopLayerName(this Layer layer)
        {
            if (layer.HasName)
            {
                // The prefix comes from the assembly's application settings, not from a document
                // dictionary; unnamed layers get null.
                return Properties.Settings.Default.RhinoLayerPhotoshopPrefix + layer.FullPath;
            }
            else
            {
                return null;
            }
        }
    }
}
