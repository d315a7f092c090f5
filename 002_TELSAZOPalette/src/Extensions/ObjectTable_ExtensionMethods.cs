/*
 * Thin extensions on a Rhino object table that apply its per-object Hide, Show, Lock and Unlock
 * calls to arrays of objects or ids, passing ignoreLayerMode through unchanged. Two more helpers
 * run GetObjectList with given enumerator settings and collect each result's id or a new ObjRef
 * into an array.
 */
using System;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using System.Collections.Generic;

namespace TELSAZO.Palette.Extensions {
  // http://mcneel.myjetbrains.com/youtrack/issue/RH-62603#tab=Activity&postpone=true
  public static class ObjectTable_ExtensionMethods {
    /// <summary>
    /// Objects are processed in array order with no check on the result of each call.
    /// </summary>
    public static void Hide(this ObjectTable table, RhinoObject[] objs, bool ignoreLayerMode) {
      foreach (var obj in objs)
        table.Hide(obj, ignoreLayerMode);
    }

    public static void Hide(this ObjectTable table, Guid[] ids, bool ignoreLayerMode) {
      foreach (var id in ids)
        table.Hide(id, ignoreLayerMode);
    }

    public static void Show(this ObjectTable table, RhinoObject[] objs, bool ignoreLayerMode) {
      foreach (var obj in objs)
        table.Show(obj, ignoreLayerMode);
    }

    public static void Show(this ObjectTable table, Guid[] ids, bool ignoreLayerMode) {
      foreach (var id in ids)
        table.Show(id, ignoreLayerMode);
    }

    public static void Lock(this ObjectTable table, Guid[] ids, bool ignoreLayerMode) {
      foreach (var id in ids)
        table.Lock(id, ignoreLayerMode);
    }

    public static void Unlock(this ObjectTable table, Guid[] ids, bool ignoreLayerMode) {
      foreach (var id in ids)
        table.Unlock(id, ignoreLayerMode);
    }

    /// <summary>
    /// Returns an empty array when no object matches the settings; ids come back in the order
    /// GetObjectList yields them.
    /// </summary>
    public static Guid[] GetObjectIdList(this ObjectTable table, ObjectEnumeratorSettings settings) {
      var list = new List<Guid>();
      foreach (var rhObj in table.GetObjectList(settings))
        list.Add(rhObj.Id);
      return list.ToArray();
    }

    /// <summary>
    /// Each ObjRef is built directly from the enumerated object, one per match.
    /// </summary>
    public static ObjRef[] GetObjRefList(this ObjectTable table, ObjectEnumeratorSettings settings) {
      var list = new List<ObjRef>();
      foreach(var rhObj in table.GetObjectList(settings))
        list.Add(new ObjRef(rhObj));
      return list.ToArray();
    }
  }
}
