// Stand-in for Rhino (RhinoCommon): views, layout pages with their details, viewports and view capture.
// Nothing is rendered: a viewport knows what it shows, and a capture lists it.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
    public enum ViewportType { Model = 0, PageViewMainViewport = 1, DetailViewport = 2 }

    public class RhinoViewport
    {
        readonly Dictionary<string, string> _user_strings = new Dictionary<string, string>();

        internal RhinoViewport(RhinoView parent, ViewportType type, string name, Guid id)
        {
            ParentView = parent; ViewportType = type; Name = name; Id = id == Guid.Empty ? Guid.NewGuid() : id;
        }

        public Guid Id { get; }
        public string Name { get; set; }
        public ViewportType ViewportType { get; }
        public RhinoView ParentView { get; }
        /// <summary>The model-space window a detail shows; an invalid box shows everything.</summary>
        public BoundingBox ModelWindow { get; set; }
        public string TraceImage { get; private set; }
        internal IDictionary<string, string> UserStrings => _user_strings;

        public string GetUserString(string key) => _user_strings.TryGetValue(key, out var value) ? value : null;
        public bool SetUserString(string key, string value)
        {
            if (value == null) _user_strings.Remove(key); else _user_strings[key] = value;
            return true;
        }

        /// <summary>
        /// Always World XY in this stub, whatever the viewport; Rhino gives the viewport's own
        /// active construction plane.
        /// </summary>
        public Plane ConstructionPlane() => Plane.WorldXY;
        /// <summary>
        /// These report success or the box's validity but move no camera, unlike Rhino, which zooms
        /// the view; ModelWindow changes only when it is set directly.
        /// </summary>
        public bool ZoomExtents() => true;
        public bool ZoomBoundingBox(BoundingBox box) => box.IsValid;

        /// <summary>A page shows its own sheet; a detail its model window; a model view everything.</summary>
        public bool IsVisible(BoundingBox bbox)
        {
            if (ViewportType == ViewportType.PageViewMainViewport && ParentView is RhinoPageView page)
                return new BoundingBox(new Point3d(0, 0, 0), new Point3d(page.PageWidth, page.PageHeight, 0)).Intersects(bbox);
            return !ModelWindow.IsValid || ModelWindow.Intersects(bbox);
        }

        /// <summary>Whether the object belongs to the space this viewport shows.</summary>
        internal bool Shows(RhinoObject obj)
        {
            if (ViewportType == ViewportType.PageViewMainViewport)
                return obj.Attributes.Space == ActiveSpace.PageSpace && obj.Attributes.ViewportId == Id;
            return obj.Attributes.Space != ActiveSpace.PageSpace && IsVisible(obj.DocumentGeometry.GetBoundingBox(false));
        }

        /// <summary>
        /// Only the file name is kept; the plane, size, grayscale and filter arguments are ignored
        /// here, whereas Rhino places the image on that plane at that size.
        /// </summary>
        public bool SetTraceImage(string bitmapFileName, Plane plane, double width, double height, bool grayscale, bool filtered)
        {
            TraceImage = bitmapFileName;
            ParentView.Document.Bitmaps.Files.Add(bitmapFileName);
            return true;
        }
        public void ClearTraceImage() => TraceImage = null;
        public override string ToString() => Name;
    }

    public class ViewEventArgs : EventArgs
    {
        public ViewEventArgs(RhinoView view) { View = view; }
        public RhinoView View { get; }
    }

    public class PageViewSpaceChangeEventArgs : EventArgs
    {
        public PageViewSpaceChangeEventArgs(RhinoPageView pageView, Guid newActiveDetailId, Guid oldActiveDetailId)
        {
            PageView = pageView; NewActiveDetailId = newActiveDetailId; OldActiveDetailId = oldActiveDetailId;
        }
        public RhinoPageView PageView { get; }
        public Guid NewActiveDetailId { get; }
        public Guid OldActiveDetailId { get; }
    }

    public class RhinoView
    {
        internal RhinoView(RhinoDoc doc, string name, Guid id)
        {
            Document = doc;
            MainViewport = new RhinoViewport(this, this is RhinoPageView ? ViewportType.PageViewMainViewport : ViewportType.Model, name, id);
        }

        public RhinoDoc Document { get; }
        public RhinoViewport MainViewport { get; }
        public virtual RhinoViewport ActiveViewport => MainViewport;
        public Guid ActiveViewportID => ActiveViewport.Id;
        public int RedrawCount { get; private set; }
        /// <summary>
        /// Only counts calls in this stub; Rhino repaints the view.
        /// </summary>
        public void Redraw() => RedrawCount++;

        public static event EventHandler<ViewEventArgs> SetActive;
        public static event EventHandler<ViewEventArgs> Rename;
        internal static void OnSetActive(RhinoView view) => SetActive?.Invoke(null, new ViewEventArgs(view));
        internal static void OnRename(RhinoView view) => Rename?.Invoke(null, new ViewEventArgs(view));
        public override string ToString() => MainViewport.Name;
    }

    public class RhinoPageView : RhinoView
    {
        Guid _active_detail_id;

        internal RhinoPageView(RhinoDoc doc, string name, Guid id, double width, double height) : base(doc, name, id)
        {
            PageWidth = width; PageHeight = height;
        }

        public string PageName
        {
            get => MainViewport.Name;
            set { MainViewport.Name = value; OnRename(this); }
        }
        public double PageWidth { get; set; }
        public double PageHeight { get; set; }
        public Guid ActiveDetailId => _active_detail_id;
        public DetailViewObject ActiveDetail => GetDetailViews().FirstOrDefault(d => d.Id == _active_detail_id);
        public override RhinoViewport ActiveViewport => ActiveDetail?.Viewport ?? MainViewport;

        public DetailViewObject[] GetDetailViews() =>
            Document.Objects.OfType<DetailViewObject>().Where(d => d.Attributes.ViewportId == MainViewport.Id).ToArray();

        public void SetPageAsActive() => ChangeSpace(Guid.Empty);
        public bool SetActiveDetail(Guid detailId)
        {
            if (GetDetailViews().All(d => d.Id != detailId)) return false;
            ChangeSpace(detailId);
            return true;
        }
        public bool SetActiveDetail(string detailName) =>
            GetDetailViews().FirstOrDefault(d => d.Viewport.Name == detailName) is DetailViewObject d && SetActiveDetail(d.Id);

        void ChangeSpace(Guid detailId)
        {
            var old = _active_detail_id;
            _active_detail_id = detailId;
            if (old != detailId) PageViewSpaceChange?.Invoke(this, new PageViewSpaceChangeEventArgs(this, detailId, old));
        }

        public static event EventHandler<PageViewSpaceChangeEventArgs> PageViewSpaceChange;
    }

    public class ViewCaptureSettings
    {
        public ViewCaptureSettings(RhinoPageView sourcePageView, double dotsPerInch)
        {
            PageView = sourcePageView; Resolution = dotsPerInch;
        }
        public RhinoPageView PageView { get; }
        /// <summary>
        /// Only stored in this stub: ListVisible ignores it and yields text lines, while Rhino
        /// renders the page at this many dots per inch.
        /// </summary>
        public double Resolution { get; set; }

        /// <summary>What the page shows now: its own visible objects, then each detail's.</summary>
        internal List<string> ListVisible()
        {
            var doc = PageView.Document;
            var lines = new List<string>();
            void List(RhinoViewport vp, string where)
            {
                foreach (var obj in doc.Objects.FindByFilter(new ObjectEnumeratorSettings { ViewportFilter = vp, VisibleFilter = true }))
                    if (!(obj is DetailViewObject))
                        lines.Add($"{obj.ObjectType} on {doc.Layers[obj.Attributes.LayerIndex].FullPath} ({where})");
            }
            List(PageView.MainViewport, "page");
            foreach (var detail in PageView.GetDetailViews().Where(d => !d.IsHidden))
                List(detail.Viewport, "detail " + detail.Viewport.Name);
            return lines;
        }
    }
}
