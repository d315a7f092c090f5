// Stand-in for Rhino (RhinoCommon): the tables of a document (layers, objects, views, blocks, hatch
// patterns, bitmaps).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.FileIO
{
    public class CommonComponentTable<T> : IEnumerable<T>
    {
        internal readonly List<T> Items = new List<T>();
        public int Count => Items.Count;
        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
    }
}

namespace Rhino.DocObjects.Tables
{
    public class LayerTable : Rhino.FileIO.CommonComponentTable<Layer>
    {
        internal LayerTable(RhinoDoc doc) { Document = doc; }
        public RhinoDoc Document { get; }
        public Layer this[int index] => index >= 0 && index < Items.Count ? Items[index] : null;

        /// <summary>
        /// No name check in this stub, unlike Rhino, whose Add gives -1 when a layer with the same
        /// name already exists under the same parent.
        /// </summary>
        public int Add(Layer layer)
        {
            layer.Doc = Document;
            layer.Index = Items.Count;
            Items.Add(layer);
            return layer.Index;
        }

        public int AddReferenceLayer(Layer layer)
        {
            layer.IsReference = true;
            return Add(layer);
        }

        public Layer FindIndex(int index) => this[index];
        public Layer FindId(Guid id) => id == Guid.Empty ? null : Items.FirstOrDefault(l => l.Id == id && !l.IsDeleted);
        public Layer FindName(string layerName) => Items.FirstOrDefault(l => !l.IsDeleted && string.Equals(l.Name, layerName, StringComparison.OrdinalIgnoreCase));

        public int FindByFullPath(string layerPath, int notFoundReturnValue)
        {
            var layer = Items.FirstOrDefault(l => !l.IsDeleted && string.Equals(l.FullPath, layerPath, StringComparison.OrdinalIgnoreCase));
            return layer?.Index ?? notFoundReturnValue;
        }

        /// <summary>Deletes the layer with its objects and its sub-layers.</summary>
        public bool Purge(int layerIndex, bool quiet)
        {
            var layer = this[layerIndex];
            if (layer == null || layer.IsDeleted) return false;
            foreach (var child in Items.Where(l => l.ParentLayerId == layer.Id && !l.IsDeleted).ToList())
                Purge(child.Index, quiet);
            foreach (var obj in Document.Objects.FindByLayer(layer))
                Document.Objects.Delete(obj, quiet);
            layer.IsDeleted = true;
            return true;
        }
    }

    public class ObjectTable : IEnumerable<RhinoObject>
    {
        internal ObjectTable(RhinoDoc doc) { Document = doc; }
        public RhinoDoc Document { get; }
        internal readonly List<RhinoObject> All = new List<RhinoObject>();
        public int Count => All.Count(o => !o.IsDeleted);

        internal T Add<T>(T obj) where T : RhinoObject
        {
            All.Add(obj);
            Document.Modified = true;
            return obj;
        }

        public Guid AddHatch(Hatch hatch, ObjectAttributes attributes) =>
            Add(new HatchObject(Document, (Hatch)hatch.Duplicate(), attributes?.Duplicate())).Id;

        public RhinoObject Find(Guid id) => All.FirstOrDefault(o => o.Id == id && !o.IsDeleted)?.Reference();
        public RhinoObject[] FindByLayer(Layer layer) => All.Where(o => !o.IsDeleted && o.Attributes.LayerIndex == layer.Index).Select(o => o.Reference()).ToArray();
        public IEnumerable<RhinoObject> GetObjectList(ObjectEnumeratorSettings settings) => All.Where(settings.Accepts).Select(o => o.Reference()).ToList();
        public RhinoObject[] FindByFilter(ObjectEnumeratorSettings filter) => All.Where(filter.Accepts).Select(o => o.Reference()).ToArray();

        public bool Delete(RhinoObject obj, bool quiet)
        {
            if (obj == null || obj.IsDeleted) return false;
            obj.IsDeleted = true;
            return true;
        }
        public bool Delete(Guid objectId, bool quiet) => Delete(Find(objectId), quiet);

        bool SetState(RhinoObject obj, Action<RhinoObject> change)
        {
            if (obj == null) return false;
            change(obj);
            return true;
        }
        /// <summary>
        /// ignoreLayerMode is ignored here and in the Show, Lock and Unlock calls below in this
        /// stub, unlike Rhino, where only true lets these calls act on objects whose layer is off
        /// or locked.
        /// </summary>
        public bool Hide(RhinoObject obj, bool ignoreLayerMode) => SetState(obj, o => o.IsHidden = true);
        public bool Hide(Guid objectId, bool ignoreLayerMode) => Hide(Find(objectId), ignoreLayerMode);
        public bool Show(RhinoObject obj, bool ignoreLayerMode) => SetState(obj, o => o.IsHidden = false);
        public bool Show(Guid objectId, bool ignoreLayerMode) => Show(Find(objectId), ignoreLayerMode);
        public bool Lock(RhinoObject obj, bool ignoreLayerMode) => SetState(obj, o => o.IsLocked = true);
        public bool Lock(Guid objectId, bool ignoreLayerMode) => Lock(Find(objectId), ignoreLayerMode);
        public bool Unlock(RhinoObject obj, bool ignoreLayerMode) => SetState(obj, o => o.IsLocked = false);
        public bool Unlock(Guid objectId, bool ignoreLayerMode) => Unlock(Find(objectId), ignoreLayerMode);

        public IEnumerator<RhinoObject> GetEnumerator() => All.Where(o => !o.IsDeleted).Select(o => o.Reference()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InstanceDefinitionTable : Rhino.FileIO.CommonComponentTable<InstanceDefinition>
    {
        internal InstanceDefinitionTable(RhinoDoc doc) { Document = doc; }
        public RhinoDoc Document { get; }
        public InstanceDefinition this[int index] => Items[index];
        public InstanceDefinition FindId(Guid id) => Items.FirstOrDefault(d => d.Id == id);
        public InstanceDefinition Find(string instanceDefinitionName) => Items.FirstOrDefault(d => !d.IsDeleted && d.Name == instanceDefinitionName);

        internal InstanceDefinition Add(InstanceDefinition idef)
        {
            idef.Doc = Document;
            idef.Index = Items.Count;
            Items.Add(idef);
            return idef;
        }

        /// <summary>Reads a linked block's objects again from its file.</summary>
        public bool RefreshLinkedBlock(InstanceDefinition definition)
        {
            if (definition.ArchiveFileStatus < InstanceDefinitionArchiveFileStatus.LinkedFileIsUpToDate) return false;
            definition.Objects.Clear();
            DocumentFile.ReadLinkedBlock(Document, definition);
            return true;
        }
    }

    public class HatchPatternTable : Rhino.FileIO.CommonComponentTable<HatchPattern>
    {
        internal HatchPatternTable() { Add(new HatchPattern { Name = "Solid" }); Add(new HatchPattern { Name = "Hatch1" }); }
        public HatchPattern this[int index] => index >= 0 && index < Items.Count ? Items[index] : null;
        public int Add(HatchPattern pattern) { pattern.Index = Items.Count; Items.Add(pattern); return pattern.Index; }
        public HatchPattern FindName(string name) => Items.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Bitmaps the document holds, by file name (trace images load theirs from file).</summary>
    public class BitmapTable
    {
        internal readonly HashSet<string> Files = new HashSet<string>();
        public bool DeleteBitmap(string fileName) => Files.Remove(fileName);
    }

    public class ViewTable : IEnumerable<RhinoView>
    {
        internal ViewTable(RhinoDoc doc) { Document = doc; }
        public RhinoDoc Document { get; }
        internal readonly List<RhinoView> Views = new List<RhinoView>();
        RhinoView _active;

        public bool RedrawEnabled { get; set; } = true;
        public bool ModelSpaceIsActive => !(ActiveView is RhinoPageView);

        public RhinoView ActiveView
        {
            get => _active ?? Views.FirstOrDefault();
            set
            {
                if (value == null || value == _active) return;
                _active = value;
                RhinoView.OnSetActive(value);
            }
        }

        internal T Add<T>(T view) where T : RhinoView { Views.Add(view); return view; }
        public RhinoPageView[] GetPageViews() => Views.OfType<RhinoPageView>().ToArray();
        public RhinoView[] GetStandardRhinoViews() => Views.Where(v => !(v is RhinoPageView)).ToArray();
        public RhinoView Find(Guid mainViewportId) => Views.FirstOrDefault(v => v.MainViewport.Id == mainViewportId);
        public RhinoView Find(string mainViewportName, bool compareCase) =>
            Views.FirstOrDefault(v => string.Equals(v.MainViewport.Name, mainViewportName, compareCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase));
        public void Redraw() { if (RedrawEnabled) foreach (var v in Views) v.Redraw(); }

        public IEnumerator<RhinoView> GetEnumerator() => Views.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
