// Stand-in for Rhino (RhinoCommon): the geometry that the plug-in builds and measures, plain: planar
// polygons stand for curves, trimmed planes and hatches.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public override string ToString() => $"{X:0.###},{Y:0.###},{Z:0.###}";
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public struct Plane
    {
        /// <summary>
        /// The axes are kept exactly as given here, so PointAt scales by their lengths;
        /// RhinoCommon's Plane constructor unitizes and orthogonalizes them.
        /// </summary>
        public Plane(Point3d origin, Vector3d xAxis, Vector3d yAxis) { Origin = origin; XAxis = xAxis; YAxis = yAxis; }
        public static Plane WorldXY => new Plane(new Point3d(0, 0, 0), new Vector3d(1, 0, 0), new Vector3d(0, 1, 0));
        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Point3d PointAt(double u, double v) =>
            new Point3d(Origin.X + u * XAxis.X + v * YAxis.X, Origin.Y + u * XAxis.Y + v * YAxis.Y, Origin.Z + u * XAxis.Z + v * YAxis.Z);
    }

    public struct Transform
    {
        // Row-major 4x4 matrix; only the affine part is used.
        double[] _m;
        /// <summary>
        /// A default Transform acts as the identity in this stub, while in RhinoCommon a
        /// default-constructed Transform is all zeros and only Transform.Identity is the identity.
        /// </summary>
        double[] M => _m ?? (_m = new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });
        public static Transform Identity => new Transform();
        public static Transform FromArray(double[] values) { var t = new Transform(); if (values != null && values.Length == 16) t._m = (double[])values.Clone(); return t; }
        public double[] ToArray() => (double[])M.Clone();
        public static Transform Multiply(Transform a, Transform b)
        {
            var r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += a.M[i * 4 + k] * b.M[k * 4 + j];
            return new Transform { _m = r };
        }
        public Point3d Apply(Point3d p) => new Point3d(
            M[0] * p.X + M[1] * p.Y + M[2] * p.Z + M[3],
            M[4] * p.X + M[5] * p.Y + M[6] * p.Z + M[7],
            M[8] * p.X + M[9] * p.Y + M[10] * p.Z + M[11]);
    }

    public struct BoundingBox
    {
        /// <summary>
        /// Here IsValid is always true for a min and max pair; RhinoCommon reports a box whose min
        /// exceeds its max as invalid.
        /// </summary>
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; IsValid = true; }
        public BoundingBox(IEnumerable<Point3d> points)
        {
            var list = points.ToList();
            IsValid = list.Count > 0;
            Min = IsValid ? new Point3d(list.Min(p => p.X), list.Min(p => p.Y), list.Min(p => p.Z)) : new Point3d();
            Max = IsValid ? new Point3d(list.Max(p => p.X), list.Max(p => p.Y), list.Max(p => p.Z)) : new Point3d();
        }
        public Point3d Min { get; set; }
        public Point3d Max { get; set; }
        public bool IsValid { get; }
        public bool Intersects(BoundingBox other) =>
            IsValid && other.IsValid && Min.X <= other.Max.X && other.Min.X <= Max.X && Min.Y <= other.Max.Y && other.Min.Y <= Max.Y;
    }

    public struct Rectangle3d
    {
        readonly Plane _plane;
        readonly double _width, _height;
        public Rectangle3d(Plane plane, double width, double height) { _plane = plane; _width = width; _height = height; }
        public double Width => _width;
        public double Height => _height;
        public Point3d[] Corners => new[] { _plane.PointAt(0, 0), _plane.PointAt(_width, 0), _plane.PointAt(_width, _height), _plane.PointAt(0, _height) };
        public BoundingBox BoundingBox => new BoundingBox(Corners);
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(Corners.Concat(new[] { Corners[0] }));
    }

    public abstract class GeometryBase : IDisposable
    {
        public abstract BoundingBox GetBoundingBox(bool accurate);
        /// <summary>
        /// Types that do not override this, such as Brep and DetailView, stay unmoved here yet
        /// report success; RhinoCommon transforms them.
        /// </summary>
        public virtual bool Transform(Transform xform) => true;
        public virtual GeometryBase Duplicate() => (GeometryBase)MemberwiseClone();
        public void Dispose() { }
    }

    public class Point : GeometryBase
    {
        public Point(Point3d location) { Location = location; }
        public Point3d Location { get; set; }
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(new[] { Location });
        public override bool Transform(Transform xform) { Location = xform.Apply(Location); return true; }
    }

    /// <summary>A curve is kept as the polyline through its points.</summary>
    public class Curve : GeometryBase
    {
        public Curve(IEnumerable<Point3d> points) { Points = points.ToList(); }
        public List<Point3d> Points { get; private set; }
        public bool IsClosed => Points.Count > 2 && Points[0].Equals(Points[Points.Count - 1]);
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Points);
        public override bool Transform(Transform xform) { Points = Points.Select(xform.Apply).ToList(); return true; }
        public override GeometryBase Duplicate() => new Curve(Points);

        /// <summary>Joins open curves whose ends meet; closed curves stay as they are.</summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves)
        {
            var pending = inputCurves.Select(c => new List<Point3d>(c.Points)).ToList();
            var joined = new List<Curve>();
            while (pending.Count > 0)
            {
                var current = pending[0];
                pending.RemoveAt(0);
                // Ends join only when exactly equal in this stub; RhinoCommon joins ends that meet
                // within a tolerance.
                for (bool grew = true; grew && !(current.Count > 2 && current[0].Equals(current[current.Count - 1]));)
                {
                    grew = false;
                    foreach (var other in pending)
                    {
                        if (other[0].Equals(current[current.Count - 1])) { current.AddRange(other.Skip(1)); }
                        else if (other[other.Count - 1].Equals(current[current.Count - 1])) { current.AddRange(Enumerable.Reverse(other).Skip(1)); }
                        else continue;
                        pending.Remove(other);
                        grew = true;
                        break;
                    }
                }
                joined.Add(new PolylineCurve(current));
            }
            return joined.ToArray();
        }
    }

    public class PolylineCurve : Curve
    {
        public PolylineCurve(IEnumerable<Point3d> points) : base(points) { }
    }

    public class NurbsCurve : Curve
    {
        public NurbsCurve(IEnumerable<Point3d> points) : base(points) { }
    }

    /// <summary>A planar region: one outer loop and the loops cut out of it.</summary>
    public class Brep : GeometryBase
    {
        public Curve Outer { get; private set; }
        public List<Curve> Holes { get; } = new List<Curve>();

        public static Brep CreateTrimmedPlane(Plane plane, Curve curve) => new Brep { Outer = curve };

        /// <summary>Cuts each of the second set out of each of the first: loops inside the region become holes.</summary>
        public static Brep[] CreateBooleanDifference(IEnumerable<Brep> firstBreps, IEnumerable<Brep> secondBreps, double tolerance)
        {
            var result = new List<Brep>();
            foreach (var first in firstBreps)
            {
                var brep = new Brep { Outer = first.Outer };
                brep.Holes.AddRange(first.Holes);
                foreach (var cut in secondBreps)
                    if (first.GetBoundingBox(true).Intersects(cut.GetBoundingBox(true)))
                        brep.Holes.Add(cut.Outer);
                result.Add(brep);
            }
            return result.ToArray();
        }

        public Curve[] DuplicateEdgeCurves() => new[] { Outer }.Concat(Holes).Select(c => (Curve)c.Duplicate()).ToArray();
        public override BoundingBox GetBoundingBox(bool accurate) => Outer.GetBoundingBox(accurate);
    }

    public class Hatch : GeometryBase
    {
        public int PatternIndex { get; set; }
        public Curve Outer { get; set; }
        public List<Curve> Inner { get; } = new List<Curve>();

        /// <summary>Closed curves make one hatch: the largest is its boundary, the others its holes.</summary>
        public static Hatch[] Create(IEnumerable<Curve> curves, int hatchPatternIndex, double rotationRadians, double scale, double tolerance)
        {
            // Rotation, scale and tolerance are ignored here, and the loops are ranked by
            // bounding-box area into a single hatch; RhinoCommon can return several hatches.
            var closed = curves.Where(c => c.IsClosed).OrderByDescending(c => Area(c.GetBoundingBox(true))).ToList();
            if (closed.Count == 0) return new Hatch[0];
            var hatch = new Hatch { PatternIndex = hatchPatternIndex, Outer = closed[0] };
            hatch.Inner.AddRange(closed.Skip(1));
            return new[] { hatch };
        }

        static double Area(BoundingBox b) => (b.Max.X - b.Min.X) * (b.Max.Y - b.Min.Y);
        public override BoundingBox GetBoundingBox(bool accurate) => Outer.GetBoundingBox(accurate);
        public override bool Transform(Transform xform)
        {
            Outer.Transform(xform);
            foreach (var c in Inner) c.Transform(xform);
            return true;
        }
        public override GeometryBase Duplicate()
        {
            var copy = new Hatch { PatternIndex = PatternIndex, Outer = (Curve)Outer.Duplicate() };
            copy.Inner.AddRange(Inner.Select(c => (Curve)c.Duplicate()));
            return copy;
        }
    }

    /// <summary>The rectangle a detail occupies on its page.</summary>
    public class DetailView : GeometryBase
    {
        public DetailView(BoundingBox box) { Box = box; }
        public BoundingBox Box { get; private set; }
        public override BoundingBox GetBoundingBox(bool accurate) => Box;
    }

    public class InstanceReferenceGeometry : GeometryBase
    {
        public InstanceReferenceGeometry(Guid definitionId, Transform xform, Func<BoundingBox> definitionBox)
        {
            ParentIdefId = definitionId; Xform = xform; _definitionBox = definitionBox;
        }
        readonly Func<BoundingBox> _definitionBox;
        public Guid ParentIdefId { get; }
        public Transform Xform { get; private set; }
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var box = _definitionBox();
            if (!box.IsValid) return box;
            var xf = Xform;
            return new BoundingBox(new[] { box.Min, box.Max, new Point3d(box.Min.X, box.Max.Y, 0), new Point3d(box.Max.X, box.Min.Y, 0) }.Select(p => xf.Apply(p)));
        }
        public override bool Transform(Transform xform) { Xform = Geometry.Transform.Multiply(xform, Xform); return true; }
    }
}
