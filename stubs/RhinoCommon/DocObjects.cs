// Stand-in for Rhino (RhinoCommon): layers, objects, block definitions and hatch patterns of a document.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Collections;
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    [Flags]
    public enum ObjectType : uint
    {
        None = 0, Point = 1, Curve = 4, Brep = 16, InstanceReference = 4096, Hatch = 65536, Detail = 1073741824, AnyObject = 4294967295
    }

    public enum ActiveSpace { None = 0, ModelSpace = 1, PageSpace = 2 }
    public enum ObjectPlotColorSource { PlotColorFromLayer = 0, PlotColorFromObject = 1, PlotColorFromDisplay = 2, PlotColorFromParent = 3 }

    public enum InstanceDefinitionArchiveFileStatus
    {
        NotALinkedInstanceDefinition = -3, LinkedFileNotReadable = -2, LinkedFileNotFound = -1,
        LinkedFileIsUpToDate = 0, LinkedFileIsNewer = 1, LinkedFileIsOlder = 2, LinkedFileIsDifferent = 3
    }

    public class ObjectAttributes
    {
        public int LayerIndex { get; set; }
        public ActiveSpace Space { get; set; } = ActiveSpace.ModelSpace;
        public Guid ViewportId { get; set; }
        public ObjectPlotColorSource PlotColorSource { get; set; }
        public string Name { get; set; }
        public ObjectAttributes Duplicate() => (ObjectAttributes)MemberwiseClone();
    }

    public class Layer
    {
        internal RhinoDoc Doc;
        readonly Dictionary<Guid, bool> _per_viewport_visible = new Dictionary<Guid, bool>();

        public Guid Id { get; internal set; } = Guid.NewGuid();
        public string Name { get; set; }
        public int Index { get; internal set; } = -1;
        public Guid ParentLayerId { get; set; }
        public bool IsDeleted { get; internal set; }
        public bool IsReference { get; internal set; }
        public bool IsVisible { get; set; } = true;
        public bool IsLocked { get; set; }
        public Color Color { get; set; } = Color.Black;
        public Color PlotColor { get; set; } = Color.Black;
        public ArchivableDictionary UserDictionary { get; } = new ArchivableDictionary();
        public bool HasName => !string.IsNullOrEmpty(Name);
        public bool HasId => Id != Guid.Empty;
        internal IDictionary<Guid, bool> PerViewportVisibility => _per_viewport_visible;

        public string FullPath
        {
            get
            {
                var parent = Doc?.Layers.FindId(ParentLayerId);
                return parent == null ? Name : parent.FullPath + "::" + Name;
            }
        }

        /// <summary>Visible in the viewport: on, on there, and so is its parent.</summary>
        public bool PerViewportIsVisible(Guid viewportId)
        {
            if (!IsVisible || !PerViewportPersistentVisibility(viewportId)) return false;
            var parent = Doc?.Layers.FindId(ParentLayerId);
            return parent == null || parent.PerViewportIsVisible(viewportId);
        }

        public bool PerViewportPersistentVisibility(Guid viewportId) =>
            !_per_viewport_visible.TryGetValue(viewportId, out var visible) || visible;

        public void SetPerViewportVisible(Guid viewportId, bool visible) => _per_viewport_visible[viewportId] = visible;
        /// <summary>
        /// Writes the same per-viewport entry as SetPerViewportVisible in this stub, so the last
        /// call of either wins; Rhino keeps the current and the persistent per-viewport visibility
        /// apart.
        /// </summary>
        public void SetPerViewportPersistentVisibility(Guid viewportId, bool persistentVisibility) => _per_viewport_visible[viewportId] = persistentVisibility;
        public override string ToString() => FullPath;
    }

    public class HatchPattern
    {
        public string Name { get; set; }
        public int Index { get; internal set; }
    }

    public class RhinoObject : IDisposable
    {
        internal RhinoObject(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes)
        {
            Document = doc; DocumentGeometry = geometry; Attributes = attributes ?? new ObjectAttributes();
        }

        // As in Rhino, each lookup hands out its own reference to the document's object. A change to
        // its Geometry goes to a copy that this reference keeps; the document's geometry stays as it is.
        RhinoObject _document_object;
        GeometryBase _geometry;
        bool _deleted, _hidden, _locked;
        RhinoObject DocumentObject => _document_object ?? this;
        internal GeometryBase DocumentGeometry { get; }
        internal RhinoObject Reference()
        {
            var reference = (RhinoObject)MemberwiseClone();
            reference._document_object = DocumentObject;
            reference._geometry = null;
            return reference;
        }

        public Guid Id { get; internal set; } = Guid.NewGuid();
        public RhinoDoc Document { get; }
        public GeometryBase Geometry => _geometry ?? (_geometry = DocumentGeometry.Duplicate());
        public ObjectAttributes Attributes { get; set; }
        public bool IsDeleted { get => DocumentObject._deleted; internal set => DocumentObject._deleted = value; }
        public bool IsHidden { get => DocumentObject._hidden; internal set => DocumentObject._hidden = value; }
        public bool IsLocked { get => DocumentObject._locked; internal set => DocumentObject._locked = value; }
        /// <summary>Geometry that belongs to a block definition rather than to the document's objects.</summary>
        public bool IsInstanceDefinitionGeometry { get; internal set; }
        public bool Visible => !IsHidden && !IsDeleted && Document.Layers[Attributes.LayerIndex].IsVisible;

        public virtual ObjectType ObjectType
        {
            get
            {
                switch (DocumentGeometry)
                {
                    case Hatch _: return ObjectType.Hatch;
                    case Curve _: return ObjectType.Curve;
                    case Brep _: return ObjectType.Brep;
                    // Any geometry other than a hatch, curve or brep reports Point in this stub,
                    // whereas Rhino reports its actual type.
                    default: return ObjectType.Point;
                }
            }
        }

        /// <summary>
        /// Releases nothing in this stub; Rhino's object frees its native resources on Dispose.
        /// </summary>
        public void Dispose() { }
        public override string ToString() => $"{ObjectType} {Id}";
    }

    public class HatchObject : RhinoObject
    {
        internal HatchObject(RhinoDoc doc, Hatch hatch, ObjectAttributes attributes) : base(doc, hatch, attributes) { }
        public Hatch HatchGeometry => (Hatch)Geometry;
    }

    public class InstanceObject : RhinoObject
    {
        internal InstanceObject(RhinoDoc doc, InstanceReferenceGeometry geometry, ObjectAttributes attributes) : base(doc, geometry, attributes) { }
        public override ObjectType ObjectType => ObjectType.InstanceReference;
        public new InstanceReferenceGeometry Geometry => (InstanceReferenceGeometry)base.Geometry;
        public InstanceDefinition InstanceDefinition => Document.InstanceDefinitions.FindId(Geometry.ParentIdefId);
        public Transform InstanceXform => ((InstanceReferenceGeometry)DocumentGeometry).Xform;
    }

    public class DetailViewObject : RhinoObject
    {
        internal DetailViewObject(RhinoDoc doc, DetailView detail, ObjectAttributes attributes, RhinoViewport viewport) : base(doc, detail, attributes)
        {
            Viewport = viewport;
        }
        public override ObjectType ObjectType => ObjectType.Detail;
        public new DetailView Geometry => (DetailView)base.Geometry;
        public RhinoViewport Viewport { get; }
    }

    public class InstanceDefinition
    {
        internal RhinoDoc Doc;
        internal readonly List<RhinoObject> Objects = new List<RhinoObject>();

        public Guid Id { get; internal set; } = Guid.NewGuid();
        public string Name { get; set; }
        public int Index { get; internal set; }
        public bool IsDeleted { get; internal set; }
        /// <summary>The file a linked block comes from, and the file's time when it was last read.</summary>
        public string SourceArchive { get; internal set; }
        internal DateTime SourceArchiveTime;

        public int ObjectCount => Objects.Count;
        public RhinoObject Object(int index) => Objects[index].Reference();
        public RhinoObject[] GetObjects() => Objects.Select(o => o.Reference()).ToArray();

        public InstanceDefinitionArchiveFileStatus ArchiveFileStatus
        {
            get
            {
                if (string.IsNullOrEmpty(SourceArchive)) return InstanceDefinitionArchiveFileStatus.NotALinkedInstanceDefinition;
                if (!System.IO.File.Exists(SourceArchive)) return InstanceDefinitionArchiveFileStatus.LinkedFileNotFound;
                var time = System.IO.File.GetLastWriteTimeUtc(SourceArchive);
                // The stub compares only last-write times and never reports LinkedFileNotReadable
                // or LinkedFileIsDifferent, which Rhino can return.
                if (time > SourceArchiveTime) return InstanceDefinitionArchiveFileStatus.LinkedFileIsNewer;
                if (time < SourceArchiveTime) return InstanceDefinitionArchiveFileStatus.LinkedFileIsOlder;
                return InstanceDefinitionArchiveFileStatus.LinkedFileIsUpToDate;
            }
        }

        /// <summary>wheretoLook: 0 top-level references, 1 also references nested in other blocks, 2 only nested ones.</summary>
        public InstanceObject[] GetReferences(int wheretoLook)
        {
            var top = Doc.Objects.All.OfType<InstanceObject>().Where(o => !o.IsDeleted && o.Geometry.ParentIdefId == Id).Select(o => (InstanceObject)o.Reference());
            var nested = Doc.InstanceDefinitions.Where(d => !d.IsDeleted).SelectMany(d => d.Objects).OfType<InstanceObject>().Where(o => o.Geometry.ParentIdefId == Id).Select(o => (InstanceObject)o.Reference());
            switch (wheretoLook)
            {
                case 0: return top.ToArray();
                case 1: return top.Concat(nested).ToArray();
                default: return nested.ToArray();
            }
        }

        /// <summary>The block definitions that hold a reference to this one.</summary>
        public InstanceDefinition[] GetContainers() =>
            Doc.InstanceDefinitions.Where(d => !d.IsDeleted && d.Objects.OfType<InstanceObject>().Any(o => o.Geometry.ParentIdefId == Id)).ToArray();

        public override string ToString() => Name;
    }

    public class ObjectEnumeratorSettings
    {
        public bool NormalObjects { get; set; } = true;
        public bool LockedObjects { get; set; } = true;
        public bool HiddenObjects { get; set; }
        public bool DeletedObjects { get; set; }
        public bool VisibleFilter { get; set; }
        public ObjectType ObjectTypeFilter { get; set; } = ObjectType.AnyObject;
        public int LayerIndexFilter { get; set; } = -1;
        public RhinoViewport ViewportFilter { get; set; }

        internal bool Accepts(RhinoObject obj)
        {
            if (obj.IsDeleted && !DeletedObjects) return false;
            if (obj.IsHidden && !HiddenObjects) return false;
            if (obj.IsLocked && !obj.IsHidden && !LockedObjects) return false;
            if (!obj.IsHidden && !obj.IsLocked && !NormalObjects) return false;
            if ((ObjectTypeFilter & obj.ObjectType) == 0) return false;
            if (LayerIndexFilter >= 0 && obj.Attributes.LayerIndex != LayerIndexFilter) return false;
            if (ViewportFilter != null && !ViewportFilter.Shows(obj)) return false;
            if (VisibleFilter && !(obj.Visible && (ViewportFilter == null || obj.Document.Layers[obj.Attributes.LayerIndex].PerViewportIsVisible(ViewportFilter.Id)))) return false;
            return true;
        }
    }

    public class ObjRef
    {
        public ObjRef(RhinoObject rhinoObject) { Object = rhinoObject; ObjectId = rhinoObject.Id; }
        public RhinoObject Object { get; }
        public Guid ObjectId { get; }
    }
}
