// Stand-in for the Rhino host and its RhinoCommon SDK: points, vectors, planes, circles,
// cylinders and extruded polygon profiles, written from the DogboneDaddy plug-in's calls. Not
// Rhino's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public double DistanceTo(Point3d other) => (this - other).Length;

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3d(Point3d point) : this(point.X, point.Y, point.Z)
        {
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public double Length => Math.Sqrt(this * this);

        // False, and the vector unchanged, when it has no length.
        public bool Unitize()
        {
            double length = Length;
            if (!(length > 0))
            {
                return false;
            }
            X /= length;
            Y /= length;
            Z /= length;
            return true;
        }

        public bool Reverse()
        {
            X = -X;
            Y = -Y;
            Z = -Z;
            return true;
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        // Between two vectors, * is the dot product.
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3d operator *(Vector3d v, double s) => new Vector3d(v.X * s, v.Y * s, v.Z * s);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d v) => new Vector3d(-v.X, -v.Y, -v.Z);
    }

    public struct Interval
    {
        public Interval(double t0, double t1)
        {
            T0 = t0;
            T1 = t1;
        }

        public double T0 { get; }
        public double T1 { get; }
        public double Mid => 0.5 * (T0 + T1);
    }

    public struct BoundingBox
    {
        public BoundingBox(Point3d min, Point3d max)
        {
            Min = min;
            Max = max;
        }

        public Point3d Min { get; }
        public Point3d Max { get; }
        public bool IsValid => Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
    }

    public struct Plane
    {
        public Plane(Point3d origin, Vector3d normal)
        {
            Origin = origin;
            normal.Unitize();
            Normal = normal;
        }

        public Point3d Origin { get; }
        public Vector3d Normal { get; }
    }

    public struct Circle
    {
        public Circle(Plane plane, double radius)
        {
            Plane = plane;
            Radius = radius;
        }

        public Plane Plane { get; }
        public double Radius { get; }
    }

    // A circle swept along its plane's normal by Height.
    public struct Cylinder
    {
        public Cylinder(Circle baseCircle, double height)
        {
            BaseCircle = baseCircle;
            Height = height;
        }

        internal Circle BaseCircle { get; }
        internal double Height { get; }

        public Brep ToBrep(bool capBottom, bool capTop) => new Brep(this, capBottom && capTop);

        internal bool Contains(Point3d point)
        {
            Vector3d axis = BaseCircle.Plane.Normal;
            Vector3d fromBase = point - BaseCircle.Plane.Origin;
            double along = fromBase * axis;
            return along >= 0 && along <= Height && (fromBase - axis * along).Length <= BaseCircle.Radius;
        }
    }

    public abstract class GeometryBase
    {
    }

    public abstract class Curve : GeometryBase
    {
    }

    // The corners of a closed planar profile; a last point equal to the first is allowed.
    public class PolylineCurve : Curve
    {
        public PolylineCurve(IEnumerable<Point3d> points)
        {
            Points = points.ToList();
        }

        internal List<Point3d> Points { get; }
    }

    // A planar polygon profile extruded along its plane's normal.
    public class Extrusion : GeometryBase
    {
        readonly List<Point3d> profile;
        readonly Vector3d path;
        readonly bool capped;

        Extrusion(List<Point3d> profile, Vector3d path, bool capped)
        {
            this.profile = profile;
            this.path = path;
            this.capped = capped;
        }

        // Null for a profile that is not a polygon with an area.
        public static Extrusion Create(Curve planarCurve, double height, bool cap)
        {
            List<Point3d> points = ((PolylineCurve)planarCurve).Points.ToList();
            if (points.Count > 1 && points[0].DistanceTo(points[points.Count - 1]) == 0)
            {
                points.RemoveAt(points.Count - 1);
            }
            Vector3d normal = BrepFace.AreaVector(points);
            if (points.Count < 3 || !normal.Unitize())
            {
                return null;
            }
            return new Extrusion(points, normal * height, cap);
        }

        // A face for each side of the profile, then the bottom and top caps. The profile runs
        // counter-clockwise about its normal, so a side's surface normal points out of the solid
        // when the height is positive; the bottom cap's surface is the profile's plane.
        public Brep ToBrep()
        {
            bool inward = path * BrepFace.AreaVector(profile) < 0;
            var faces = new List<BrepFace>();
            for (int i = 0; i < profile.Count; i++)
            {
                Point3d a = profile[i];
                Point3d b = profile[(i + 1) % profile.Count];
                faces.Add(new BrepFace(new[] { a, b, b + path, a + path }, inward));
            }
            if (capped)
            {
                faces.Add(new BrepFace(profile, !inward));
                faces.Add(new BrepFace(profile.Select(p => p + path), inward));
            }
            return new Brep(faces);
        }
    }
}
