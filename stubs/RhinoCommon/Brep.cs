// Stand-in for the Rhino host and its RhinoCommon SDK: breps bounded by planar polygon faces, a
// capped cylinder, and boolean differences, written from the DogboneDaddy plug-in's calls. Not
// Rhino's code. The boolean difference trims no faces: the result keeps the first brep's faces
// and edges and leaves out the cutters' volume when asked whether a point is inside.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public class Brep : GeometryBase
    {
        readonly List<BrepFace> faces = new List<BrepFace>();
        readonly List<BrepEdge> edges = new List<BrepEdge>();
        readonly Cylinder? cylinder;
        readonly bool cylinderCapped;
        List<Brep> cutters = new List<Brep>();

        // Each side of a face that stands again in another face, either way round, is one edge
        // between the two.
        internal Brep(IEnumerable<BrepFace> faceList)
        {
            faces.AddRange(faceList);
            for (int f = 0; f < faces.Count; f++)
            {
                List<Point3d> c = faces[f].Corners;
                for (int i = 0; i < c.Count; i++)
                {
                    Point3d a = c[i];
                    Point3d b = c[(i + 1) % c.Count];
                    BrepEdge edge = edges.Find(e => e.Joins(a, b));
                    if (edge == null)
                    {
                        edge = new BrepEdge(a, b);
                        edges.Add(edge);
                    }
                    edge.Faces.Add(f);
                }
            }
        }

        internal Brep(Cylinder cylinder, bool capped)
        {
            this.cylinder = cylinder;
            cylinderCapped = capped;
        }

        public IReadOnlyList<BrepFace> Faces => faces;
        public IReadOnlyList<BrepEdge> Edges => edges;

        public bool IsSolid => cylinder.HasValue
            ? cylinderCapped
            : faces.Count > 0 && edges.All(e => e.Faces.Count == 2);

        public BoundingBox GetBoundingBox(bool accurate)
        {
            List<Point3d> corners = faces.SelectMany(f => f.Corners).ToList();
            if (corners.Count == 0)
            {
                // No polygon faces (a cylinder): an invalid box.
                return new BoundingBox(new Point3d(1, 1, 1), new Point3d(0, 0, 0));
            }
            return new BoundingBox(
                new Point3d(corners.Min(p => p.X), corners.Min(p => p.Y), corners.Min(p => p.Z)),
                new Point3d(corners.Max(p => p.X), corners.Max(p => p.Y), corners.Max(p => p.Z)));
        }

        // Polygon faces: the winding number, the solid angles that the faces subtend summed over
        // 4 pi, is about 1 inside and 0 outside.
        public bool IsPointInside(Point3d point, double tolerance, bool strictlyIn)
        {
            if (!IsSolid || cutters.Any(c => c.IsPointInside(point, tolerance, strictlyIn)))
            {
                return false;
            }
            if (cylinder.HasValue)
            {
                return cylinder.Value.Contains(point);
            }
            double winding = faces.Sum(f => f.SolidAngle(point)) / (4.0 * Math.PI);
            return Math.Abs(winding) > 0.5;
        }

        // Each brep of the first set less all of the second; null when an input is not solid.
        public static Brep[] CreateBooleanDifference(IEnumerable<Brep> firstSet, IEnumerable<Brep> secondSet, double tolerance)
        {
            List<Brep> first = firstSet.ToList();
            List<Brep> second = secondSet.ToList();
            if (first.Concat(second).Any(b => !b.IsSolid))
            {
                return null;
            }
            return first.Select(b =>
            {
                var result = (Brep)b.MemberwiseClone();
                result.cutters = b.cutters.Concat(second).ToList();
                return result;
            }).ToArray();
        }
    }

    // A planar polygon face. Its corners run counter-clockwise about its surface normal.
    public class BrepFace
    {
        readonly Vector3d normal;
        readonly Vector3d uAxis;
        readonly Vector3d vAxis;
        readonly double uMin, uMax, vMin, vMax;

        internal BrepFace(IEnumerable<Point3d> corners, bool reversed)
        {
            Corners = corners.ToList();
            OrientationIsReversed = reversed;
            normal = AreaVector(Corners);
            normal.Unitize();
            uAxis = Corners[1] - Corners[0];
            uAxis.Unitize();
            vAxis = Vector3d.CrossProduct(normal, uAxis);
            List<Vector3d> fromOrigin = Corners.Select(p => p - Corners[0]).ToList();
            uMin = fromOrigin.Min(d => d * uAxis);
            uMax = fromOrigin.Max(d => d * uAxis);
            vMin = fromOrigin.Min(d => d * vAxis);
            vMax = fromOrigin.Max(d => d * vAxis);
        }

        internal List<Point3d> Corners { get; }

        // True where the surface's normal points into the solid.
        public bool OrientationIsReversed { get; }

        public bool TryGetPlane(out Plane plane, double tolerance)
        {
            plane = new Plane(Corners[0], normal);
            return Corners.All(p => Math.Abs((p - Corners[0]) * normal) <= tolerance);
        }

        public Brep DuplicateFace(bool duplicateMeshes) => new Brep(new[] { new BrepFace(Corners, OrientationIsReversed) });

        // u and v are coordinates in the face's plane, from its first corner with u along its
        // first side, clamped to the rectangle around the face: the trims are ignored.
        public bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            Vector3d d = testPoint - Corners[0];
            u = Math.Clamp(d * uAxis, uMin, uMax);
            v = Math.Clamp(d * vAxis, vMin, vMax);
            return true;
        }

        public Point3d PointAt(double u, double v) => Corners[0] + uAxis * u + vAxis * v;

        public Vector3d NormalAt(double u, double v) => normal;

        // Twice the area along the normal, summed over a fan of triangles from the first corner;
        // non-convex polygons too.
        internal static Vector3d AreaVector(IList<Point3d> corners)
        {
            var sum = new Vector3d();
            for (int i = 1; i + 1 < corners.Count; i++)
            {
                sum = sum + Vector3d.CrossProduct(corners[i] - corners[0], corners[i + 1] - corners[0]);
            }
            return sum;
        }

        // The solid angle the face subtends at a point, signed by its outward side, summed over the
        // same fan (Van Oosterom and Strackee's formula for each triangle).
        internal double SolidAngle(Point3d point)
        {
            double sum = 0;
            for (int i = 1; i + 1 < Corners.Count; i++)
            {
                Vector3d a = Corners[0] - point, b = Corners[i] - point, c = Corners[i + 1] - point;
                double la = a.Length, lb = b.Length, lc = c.Length;
                double numerator = a * Vector3d.CrossProduct(b, c);
                double denominator = la * lb * lc + (a * b) * lc + (a * c) * lb + (b * c) * la;
                sum += 2.0 * Math.Atan2(numerator, denominator);
            }
            return OrientationIsReversed ? -sum : sum;
        }
    }

    // A straight edge and the faces on either side of it.
    public class BrepEdge
    {
        internal BrepEdge(Point3d start, Point3d end)
        {
            PointAtStart = start;
            PointAtEnd = end;
        }

        internal List<int> Faces { get; } = new List<int>();
        public Point3d PointAtStart { get; }
        public Point3d PointAtEnd { get; }
        public Interval Domain => new Interval(0, PointAtStart.DistanceTo(PointAtEnd));

        public int[] AdjacentFaces() => Faces.ToArray();

        // Every edge of the stand-in is a straight segment.
        public bool IsLinear(double tolerance) => true;

        public Point3d PointAt(double t)
        {
            Vector3d direction = PointAtEnd - PointAtStart;
            direction.Unitize();
            return PointAtStart + direction * t;
        }

        internal bool Joins(Point3d a, Point3d b) =>
            (a.DistanceTo(PointAtStart) < 1e-9 && b.DistanceTo(PointAtEnd) < 1e-9)
            || (a.DistanceTo(PointAtEnd) < 1e-9 && b.DistanceTo(PointAtStart) < 1e-9);
    }

    public class AreaMassProperties
    {
        public double Area { get; private set; }
        public Point3d Centroid { get; private set; }

        // Area and centroid of the brep's polygon faces; null where it has none.
        public static AreaMassProperties Compute(Brep brep)
        {
            double area = 0;
            var moment = new Vector3d();
            foreach (BrepFace face in brep.Faces)
            {
                List<Point3d> c = face.Corners;
                Vector3d normal = face.NormalAt(0, 0);
                for (int i = 1; i + 1 < c.Count; i++)
                {
                    double triangle = 0.5 * (Vector3d.CrossProduct(c[i] - c[0], c[i + 1] - c[0]) * normal);
                    area += triangle;
                    moment = moment + (new Vector3d(c[0]) + new Vector3d(c[i]) + new Vector3d(c[i + 1])) * (triangle / 3.0);
                }
            }
            if (!(area > 0))
            {
                return null;
            }
            return new AreaMassProperties
            {
                Area = area,
                Centroid = new Point3d(moment.X / area, moment.Y / area, moment.Z / area)
            };
        }
    }
}
