/*
 * Extension methods on a Rhino document's layer table that find or create layers, delete objects
 * on a layer, and pick out layers by name pattern, export mode, hatch content or block usage. Most
 * lookups gather layers or layer indices, skip deleted layers, and return arrays sorted by short
 * name and then full path through SortByName. Hatch and block searches walk instance definitions
 * recursively, so a layer counts when a hatch or object on it sits inside a block.
 * FileSafeLayerFullPath builds a root-first path string by walking parent layer ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace TELSAZO.Palette.Extensions {
  public static class LayerTable_ExtensionMethods {
    /// <summary>
    /// Returns the layer that FindName finds by this name, or adds a new layer, or a reference
    /// layer when reference is true, and returns it from the table by its new index. Null or
    /// whitespace-only names return null.
    /// </summary>
    public static Layer GetPersistentLayer(this LayerTable table, string name, bool reference) {
      if (name == null)
        return null;
      if (name.Trim().Length == 0)
        return null;
      var layer = table.FindName(name);
      if (layer == null) {
        if (reference)
          layer = table[table.AddReferenceLayer(new Layer { Name = name })];
        else
          layer = table[table.Add(new Layer { Name = name })];
      }
      return layer;
    }

    public static void DeleteObjects(this LayerTable table, Layer layer) {
      var doc = table.Document;
      // Deletes every object FindByLayer returns for the layer, passing true as Delete's second
      // argument.
      foreach (var obj in doc.Objects.FindByLayer(layer))
        doc.Objects.Delete(obj, true);
    }

    /// <summary>
    /// Null or blank filters return all non-deleted layers.
    /// </summary>
    public static Layer[] GetLayersByFilterExpression(this LayerTable table, string filter_expression) {
      if (filter_expression == null)
        return table.GetAllLayersSorted();

      if (filter_expression.Trim().Length == 0)
        return table.GetAllLayersSorted();

      var layers = new List<Layer>();
      foreach (var layer in table) {
        if (layer.IsDeleted)
          continue;
        // The filter is used as a regular expression anchored to the end of the full path, with
        // one required character before it; "Walls" matches "Site::Walls" and "ExteriorWalls".
        if (Regex.Match(layer.FullPath, "." + filter_expression + "$", RegexOptions.Singleline).Success)
          layers.Add(layer);
      }

      var ary = layers.ToArray();
      SortByName(ref ary);
      return ary;
    }

    /// <summary>
    /// Collects non-deleted layers whose export mode for the layout equals filter; Hatch mode only
    /// considers layers that hold hatches, directly or inside blocks.
    /// </summary>
    public static Layer[] GetLayersForExportByLayoutIdByExportMode(this LayerTable table, LayerExportMode filter, Guid layout_id, bool include_instance_definition_layers) {
      var layers = new List<Layer>();
      // special case for hatches
      if (filter == LayerExportMode.Hatch) {
        foreach (var layer in table.GetLayersContainingHatchObjects()) {
          if (layer.GetExportModeByLayoutId(layout_id) != filter)
            continue;
          layers.Add(table.Document.Layers[layer.Index]);
        }
      }
      else {
        foreach (var layer in table) {
          if (layer.IsDeleted)
            continue;
          if (layer.GetExportModeByLayoutId(layout_id) != filter)
            continue;
          layers.Add(table.Document.Layers[layer.Index]);
        }
      }

      // https://mcneel.myjetbrains.com/youtrack/issue/RH-62762
      // note that the instance definition layers will still have export_mode and id_export_mode
      //   these properties are accessed from the document's layer table, not the instance definition
      if (include_instance_definition_layers) {
        // For each collected layer, the block definition objects on it add the layers of the
        // block references that show them, each layer once.
        foreach (var layer in layers.ToArray()) {
          // Hidden and locked objects are scanned too, so block geometry on a hidden or locked
          // layer still counts.
          foreach (var rhObj in table.Document.Objects.FindByFilter(new ObjectEnumeratorSettings { HiddenObjects = true, LockedObjects = true, DeletedObjects = false })) {
            if (!rhObj.IsInstanceDefinitionGeometry || rhObj.Attributes.LayerIndex != layer.Index)
              continue;
            var parent_defs = table.Document.InstanceDefinitions.FindInstanceDefinitionsContainingObject(rhObj.Id);
            if (parent_defs.Length == 0)
              continue;

            foreach (var parent_def in parent_defs) {
              // Layers added here are not expanded again, because the outer loop runs over a
              // snapshot taken before any additions.
              var instances = parent_def.GetReferences(0);
              foreach (var instance in instances)
                if (!layers.Any(l => l.Index == instance.Attributes.LayerIndex))
                  layers.Add(table.Document.Layers[instance.Attributes.LayerIndex]);
            }
          }
        }
      }

      var array = layers.ToArray();
      SortByName(ref array);
      return array;
    }

    /// <summary>
    /// Hatch-holding layers are included whatever their export mode; Verbatim layers are added only
    /// if List.Contains does not already find them.
    /// </summary>
    public static Layer[] GetAllEligibleExportLayers(this LayerTable table, Guid layout_id) {
      var layers = new List<Layer>(table.GetLayersContainingHatchObjects());

      var verbatim_layers = table.GetLayersForExportByLayoutIdByExportMode(LayerExportMode.Verbatim, layout_id, false);
      foreach (var v_layer in verbatim_layers) {
        if (!layers.Contains(v_layer))
          layers.Add(v_layer);
      }
      
      var array = layers.ToArray();
      SortByName(ref array);
      return array;
    }

    public static Layer[] GetLayersContainingHatchObjects(this LayerTable table) {
      SortedSet<int> sorted_layer_set = new SortedSet<int>();

      var doc = table.Document;
      // Instance references are fetched along with hatches so that hatches inside block
      // definitions are reached through recursion.
      var rhObjs = doc.Objects.FindByFilter(new ObjectEnumeratorSettings { ObjectTypeFilter = ObjectType.Hatch | ObjectType.InstanceReference });
      FindLayersContainingHatchesRecursive(ref sorted_layer_set, rhObjs);

      // The sorted set holds each layer index once; the indices are mapped back to layers and then
      // re-sorted by name.
      var array = new int[sorted_layer_set.Count];
      sorted_layer_set.CopyTo(array);
      var layers = new Rhino.DocObjects.Layer[array.Length];
      for (int i = 0; i < layers.Length; i++)
        layers[i] = table.Document.Layers[array[i]];
      SortByName(ref layers);
      sorted_layer_set.Clear();
      return layers;
    }

    public static Layer[] GetAllLayersSorted(this LayerTable table) {
      var tempLayers = new List<Layer>();
      foreach (var layer in table) {
        if (!layer.IsDeleted)
          tempLayers.Add(layer);
      }
      
      var layers = tempLayers.ToArray();
      SortByName(ref layers);
      return layers;
    }

    /// <summary>
    /// Sorts by short Name; layers with the same name under different parents are ordered by
    /// their full paths.
    /// </summary>
    private static void SortByName(ref Layer[] layers) {
      Array.Sort(layers, (Layer o1, Layer o2) => {
        var result = o1.Name.CompareTo(o2.Name);
        if (result != 0)
          return result;
        return o1.FullPath.CompareTo(o2.FullPath);
      });
    }

    /// <summary>
    /// A hatch is recorded by its own layer index, even inside a block, not by the layer of the
    /// referencing instance; other object types are ignored.
    /// </summary>
    private static void FindLayersContainingHatchesRecursive(ref SortedSet<int> layer_set, IEnumerable<RhinoObject> robjs) {
      foreach (var obj in robjs) {
        if (obj.IsDeleted)
          continue;
        switch (obj.ObjectType) {
          case ObjectType.InstanceReference:
            FindLayersContainingHatchesRecursive(ref layer_set, ((InstanceObject)obj).InstanceDefinition.GetObjects());
            break;
          case ObjectType.Hatch:
            layer_set.Add(obj.Attributes.LayerIndex);
            break;
        }
      }
    }

    /// <summary>
    /// Walks objects and, for objects on verbatim_layer_index found inside a block, records the
    /// layer of the instance reference that encloses them in breadcrumbs.
    /// </summary>
    private static void FindDependentInstanceObjectLayerIndexesRecursive(
      // results
      ref SortedSet<int> result,
      // default
      int verbatim_layer_index,
      // default
      int? current_instance_object_layer_index,
      // state
      SortedSet<int> breadcrumbs,
      // recursion
      IEnumerable<RhinoObject> robjs
    ) {
      foreach (var robj in robjs) {
        if (robj.IsDeleted)
          continue;

        if (robj.ObjectType == ObjectType.InstanceReference) {
          var iobj = (InstanceObject)robj;
          iobj.InstanceDefinition.GetReferences(0);
          FindDependentInstanceObjectLayerIndexesRecursive(ref result, verbatim_layer_index, robj.Attributes.LayerIndex, breadcrumbs, iobj.InstanceDefinition.GetObjects());
        }
        else if (current_instance_object_layer_index.HasValue && robj.Attributes.LayerIndex == verbatim_layer_index) {
          if (current_instance_object_layer_index.Value == verbatim_layer_index)
            continue;
          breadcrumbs.Add(current_instance_object_layer_index.Value);
        }
      }
      // Each recursion level assigns the shared breadcrumbs set to result, so the caller sees the
      // whole accumulated set.
      result = breadcrumbs;
    }

    /// <summary>
    /// First collects definitions with at least one object on the layer (the break stops after the
    /// first match), then adds the containers of those definitions, each once.
    /// </summary>
    public static InstanceDefinition[] FindImplicatedInstanceDefinitions(this LayerTable table, int layer_index) {
      var instance_defs = new List<InstanceDefinition>();
      foreach (var def in table.Document.InstanceDefinitions) {
        foreach (var obj in def.GetObjects()) {
          if (obj.Attributes.LayerIndex != layer_index)
            continue;
          instance_defs.Add(def);
          break;
        }
      }

      var current = instance_defs.ToArray();
      foreach (var def in current) {
        var containers = table.Document.InstanceDefinitions.FindInstanceDefinitionContainers(def);
        foreach (var container in containers) {
          if (!instance_defs.Contains(container))
            instance_defs.Add(container);
        }
      }
      return instance_defs.ToArray();
    }

    public static int[] FindImplicatedLayerIds(this LayerTable table, int verbatim_layer_index) {
      var layer_set = new SortedSet<int>();
      var instance_defs = FindImplicatedInstanceDefinitions(table, verbatim_layer_index);
      foreach (var _def in instance_defs) {
        // Reference layers from GetReferences(1) and GetReferences(2) are merged; the sorted set
        // drops duplicates, so the result is ascending indices.
        var instances1 = _def.GetReferences(1);
        foreach (var instance1 in instances1)
          layer_set.Add(instance1.Attributes.LayerIndex);
        var instances2 = _def.GetReferences(2);
        foreach (var instance2 in instances2)
          layer_set.Add(instance2.Attributes.LayerIndex);
      }
      return layer_set.ToArray();
    }

    internal static string FileSafeLayerFullPath(this LayerTable table, Layer layer, string hierarchy_separator) {
      // Unnamed layers yield null.
      if (!layer.HasName)
        return null;
      var layers = new List<string>(new[] { layer.Name.ToFileNameSafeString() });
      var parent = layer;
      // Walks up ParentLayerId until a root is reached, collecting sanitized names child-first,
      // then reverses them; "Walls" under "Site" with separator "_" gives "Site_Walls".
      while (true) {
        if (parent.ParentLayerId == Guid.Empty)
          break;
        parent = table.FindId(parent.ParentLayerId);
        layers.Add(parent.Name.ToFileNameSafeString());
      }
      layers.Reverse();
      return layers.Count == 1 ? layers.First() : string.Join(hierarchy_separator, layers);
    }
  }
}
