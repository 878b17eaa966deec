/*
 * Adds dogbone reliefs to the interior corners of closed solids in a Rhino document. It does this
 * by subtracting a capped cylinder along each concave straight edge that runs parallel to a chosen
 * cut axis. RunCommand reads the remembered defaults through the plug-in's Settings and runs an
 * option loop before asking for parts. For each solid, CandidateAxes proposes axes in order, and
 * CuttersForAxis is tried on each until one yields cutters. AnalyzeEdge classifies every edge
 * using TrueOutwardNormal, InFaceDir and ConcavityVote, and CuttersForAxis merges collinear
 * corners. BuildCutter, helped by EndIsOpen, shapes the cylinders, and RobustDifference subtracts
 * them before the result replaces the object.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DogboneDaddy
{
    // One plug-in instance per Rhino session. Its Settings store the
    // remembered command defaults.
    public class DogboneDaddyPlugIn : PlugIn
    {
        /// <summary>
        /// RunCommand reaches the saved settings through Instance, so it depends on this
        /// constructor having run.
        /// </summary>
        public DogboneDaddyPlugIn()
        {
            Instance = this;
        }

        public static DogboneDaddyPlugIn Instance { get; private set; }

        /// <summary>
        /// Rhino loads the plug-in on demand, for example when the command is first run, not at
        /// startup.
        /// </summary>
        public override PlugInLoadTime LoadTime => PlugInLoadTime.WhenNeeded;
    }

    // Geometry of one interior corner: the cutter is a swept circle along P0->P1.
    internal class CornerInfo
    {
        /// <summary>
        /// After CuttersForAxis, P0 is the end lower along the cut axis, and merging may move P0
        /// and P1 beyond the original edge ends.
        /// </summary>
        public Point3d P0;
        public Point3d P1;
        public Vector3d Axis;   // unit, P0->P1
        /// <summary>
        /// Equals the P0-P1 distance, and is kept equal to it whenever CuttersForAxis merges a
        /// corner into this one.
        /// </summary>
        public double Len;
        public Vector3d Opening; // bisector pointing INTO the material
        public Vector3d D0;      // material probe direction on the first face
        public Vector3d D1;      // material probe direction on the second face
    }

    internal static class DogboneCore
    {
        /// <summary>
        /// Edges within 5 degrees of the cut axis qualify, which means |cos| must be at least about
        /// 0.9962. RunCommand converts this to radians before use.
        /// </summary>
        public const double AngleTolDeg = 5.0;

        /// <summary>
        /// RunCommand saves indexes into these arrays, not the strings themselves. The code also
        /// compares "Auto" and "Tbone" literally, so the order and spelling of these entries
        /// matter.
        /// </summary>
        public static readonly string[] CutAxes = { "Auto", "Z", "Y", "X" };
        public static readonly string[] TboneAxes = { "X", "Y" };
        public static readonly string[] Styles = { "Bisector", "Tbone" };

        /// <summary>
        /// Any name other than "X" or "Y" maps to world Z, including "Auto".
        /// </summary>
        public static Vector3d AxisVec(string name)
        {
            switch (name)
            {
                case "X": return Vector3d.XAxis;
                case "Y": return Vector3d.YAxis;
                default: return Vector3d.ZAxis;
            }
        }

        // Regular endmill sized off 1/8". Inch document -> 0.125 in,
        // millimeter -> 3.175 mm, meter -> 0.003175.
        public static double DefaultToolDiameter(RhinoDoc doc)
        {
            // UnitScale returns how many model units make one inch, so 25.4 for millimeters gives
            // 0.125 * 25.4 = 3.175. A non-positive or NaN scale falls back to 3.175.
            double perInch = RhinoMath.UnitScale(UnitSystem.Inches, doc.ModelUnitSystem);
            if (perInch <= 0 || double.IsNaN(perInch))
            {
                return 3.175;
            }
            return 0.125 * perInch;
        }

        // --- slab-axis detection -------------------------------------------

        static double FaceArea(BrepFace f)
        {
            try
            {
                // DuplicateFace gives a one-face Brep whose area covers the face as trimmed. A
                // null result or an exception gives 0, and DetectSlabAxis skips faces with that
                // value.
                var amp = AreaMassProperties.Compute(f.DuplicateFace(false));
                return amp != null ? amp.Area : 0.0;
            }
            catch
            {
                return 0.0;
            }
        }

        // Normal of the largest planar face cluster of a closed solid.
        public static Vector3d? DetectSlabAxis(Brep brep, double tol)
        {
            // Groups planar faces whose normals are within 2 degrees of each other in either sign,
            // so a plate's top and bottom share one cluster. For a 100 x 50 x 6 plate, the top and
            // bottom give 10000, the long sides give 1200 and the short sides give 600, so Z wins.
            var clusterNormals = new List<Vector3d>();
            var clusterAreas = new List<double>();
            // cos(2 degrees) is about 0.99939; a dot product above this counts as the same
            // direction.
            double cosThreshold = Math.Cos(RhinoMath.ToRadians(2.0));

            foreach (BrepFace face in brep.Faces)
            {
                Plane plane;
                if (!face.TryGetPlane(out plane, tol))
                {
                    continue; // curved faces can't define a slab axis
                }
                Vector3d n = plane.Normal;
                if (!n.Unitize())
                {
                    continue;
                }
                double area = FaceArea(face);
                if (area <= 0)
                {
                    continue;
                }
                bool merged = false;
                for (int i = 0; i < clusterNormals.Count; i++)
                {
                    // The absolute value lets opposite normals merge, and a face joins only the
                    // first cluster that matches.
                    if (Math.Abs(n * clusterNormals[i]) > cosThreshold)
                    {
                        clusterAreas[i] += area;
                        merged = true;
                        break;
                    }
                }
                if (!merged)
                {
                    // The cluster's direction is the normal of its first face.
                    clusterNormals.Add(n);
                    clusterAreas.Add(area);
                }
            }

            // Returns null when no face is planar with positive area, for example an all-curved
            // solid.
            if (clusterNormals.Count == 0)
            {
                return null;
            }
            // The comparison is strict, so on equal areas the cluster found first wins.
            int best = 0;
            for (int i = 1; i < clusterAreas.Count; i++)
            {
                if (clusterAreas[i] > clusterAreas[best])
                {
                    best = i;
                }
            }
            Vector3d axis = clusterNormals[best];
            axis.Unitize();
            return axis;
        }

        // Thinnest bounding-box direction: axis-aligned parts fall out of this.
        public static Vector3d? BboxThinAxis(Brep brep)
        {
            // The box is world-aligned, so this only finds X, Y or Z. On ties Z beats Y and Y
            // beats X, so a cube gives Z, and a 100 x 50 x 6 box also gives Z.
            BoundingBox bb = brep.GetBoundingBox(true);
            if (!bb.IsValid)
            {
                return null;
            }
            double dx = bb.Max.X - bb.Min.X;
            double dy = bb.Max.Y - bb.Min.Y;
            double dz = bb.Max.Z - bb.Min.Z;
            double mn = Math.Min(dx, Math.Min(dy, dz));
            if (mn == dz) return Vector3d.ZAxis;
            if (mn == dy) return Vector3d.YAxis;
            return Vector3d.XAxis;
        }

        // --- corner analysis ------------------------------------------------

        // Unit outward normal of the face at the point closest to pt,
        // honouring the face orientation.
        static Vector3d? TrueOutwardNormal(BrepFace face, Point3d pt)
        {
            // Returns null if the point cannot be projected, or if the normal there has zero
            // length.
            double u, v;
            if (!face.ClosestPoint(pt, out u, out v))
            {
                return null;
            }
            Vector3d n = face.NormalAt(u, v);
            // NormalAt gives the surface normal; when the face is reversed in the Brep, flipping
            // it makes the normal point out of the solid.
            if (face.OrientationIsReversed)
            {
                n.Reverse();
            }
            return n.Unitize() ? n : null;
        }

        // Unit direction tangent to `face` through pt, perpendicular to the
        // edge tangent, pointing INTO the face. Three probe distances on each
        // side count as evidence; on a tie the side of the face centroid wins.
        static Vector3d? InFaceDir(
            BrepFace face, Point3d pt, Vector3d n, Vector3d edgeTangent, double tol)
        {
            // The cross product of the normal and the edge tangent lies in the face's tangent
            // plane, perpendicular to the edge. Its sign depends on the edge direction, so the
            // probes below decide which way actually runs over the face.
            Vector3d inward = Vector3d.CrossProduct(n, edgeTangent);
            if (!inward.Unitize())
            {
                return null;
            }
            // With tol 0.001, the probes sit at 0.02, 0.08 and 0.3, and the floors only apply for
            // very small tolerances.
            double[] probes = {
                Math.Max(20.0 * tol, 1e-4),
                Math.Max(80.0 * tol, 5e-4),
                Math.Max(300.0 * tol, 2e-3)
            };
            int inPlus = 0;
            int inMinus = 0;
            foreach (double side in new[] { 1.0, -1.0 })
            {
                foreach (double dist in probes)
                {
                    Point3d probe = pt + inward * (side * dist);
                    double u, v;
                    if (!face.ClosestPoint(probe, out u, out v))
                    {
                        continue;
                    }
                    Point3d onFace = face.PointAt(u, v);
                    // A probe counts for its side only when its closest point on the face lies
                    // within 2 * tol, meaning the face reaches that far in that direction.
                    if (probe.DistanceTo(onFace) > 2.0 * tol)
                    {
                        continue;
                    }
                    if (side > 0) inPlus++; else inMinus++;
                }
            }
            if (inPlus > inMinus) return inward;
            if (inMinus > inPlus) return -inward;
            // This covers both ties, including zero hits on each side. When the area computation
            // gives null or throws, the method returns null, and AnalyzeEdge then skips that
            // sample point.
            try // trimmed face: barycenter side as tie-break
            {
                var amp = AreaMassProperties.Compute(face.DuplicateFace(false));
                if (amp != null)
                {
                    return ((amp.Centroid - pt) * inward) >= 0 ? inward : -inward;
                }
            }
            catch
            {
                // indeterminate
            }
            return null;
        }

        // Majority vote over offset sample points: does the opening ray enter
        // the material? Samples bracket the corner circle.
        static bool? ConcavityVote(Brep brep, Point3d mid, Vector3d opening, double r, double tol)
        {
            // The offsets scale with the radius, with tolerance floors. With r = 1.5875 and tol
            // 0.001 they are 0.3175, 0.635 and 0.9525.
            double[] offsets = {
                Math.Max(50.0 * tol, 0.2 * r),
                Math.Max(100.0 * tol, 0.4 * r),
                Math.Max(200.0 * tol, 0.6 * r)
            };
            int insideVotes = 0;
            int outsideVotes = 0;
            foreach (double off in offsets)
            {
                // The false argument makes points lying on the surface count as inside.
                bool inPlus = brep.IsPointInside(mid + opening * off, tol, false);
                bool inMinus = brep.IsPointInside(mid - opening * off, tol, false);
                // A vote for true needs the point along +opening to be outside and the point along
                // -opening to be inside. The reverse is a vote for false, and both-in or both-out
                // gives no vote. Equal vote counts, including none at all, return null.
                if (!inPlus && inMinus) insideVotes++;
                else if (inPlus && !inMinus) outsideVotes++;
            }
            if (insideVotes > outsideVotes) return true;
            if (outsideVotes > insideVotes) return false;
            return null;
        }

        /// <summary>
        /// Returns null for edges not shared by exactly two faces, curved edges, edges no longer
        /// than tol, and edges more than the angle tolerance off the cut axis in either direction.
        /// Otherwise it returns the corner only when the votes say concave.
        /// </summary>
        static CornerInfo AnalyzeEdge(
            Brep brep, BrepEdge edge, Vector3d cutAxis,
            double angleTolRad, double tol, double r)
        {
            int[] adj = edge.AdjacentFaces();
            if (adj == null || adj.Length != 2) return null;
            if (!edge.IsLinear(tol)) return null;

            Point3d p0 = edge.PointAtStart;
            Point3d p1 = edge.PointAtEnd;
            Vector3d axis = p1 - p0;
            double len = axis.Length;
            if (len <= tol) return null;
            axis.Unitize();
            if (Math.Abs(axis * cutAxis) < Math.Cos(angleTolRad)) return null;

            BrepFace face0 = brep.Faces[adj[0]];
            BrepFace face1 = brep.Faces[adj[1]];

            // Classify at three sample points along the edge; the corner is
            // concave only if concave votes outnumber convex ones.
            Interval dom = edge.Domain;
            double span = dom.T1 - dom.T0;
            // Samples at 50, 30 and 70 percent of the domain, midpoint first. Whichever concave
            // sample comes first supplies Opening, D0 and D1.
            double[] ts = { dom.Mid, dom.T0 + 0.3 * span, dom.T0 + 0.7 * span };
            int concaveVotes = 0, convexVotes = 0;
            CornerInfo concave = null;
            foreach (double t in ts)
            {
                Point3d pt = edge.PointAt(t);
                Vector3d? n0o = TrueOutwardNormal(face0, pt);
                Vector3d? n1o = TrueOutwardNormal(face1, pt);
                if (n0o == null || n1o == null) continue;

                // Material direction along each face; undetermined, skip.
                Vector3d? d0direct = InFaceDir(face0, pt, n0o.Value, axis, tol);
                Vector3d? d1direct = InFaceDir(face1, pt, n1o.Value, axis, tol);
                if (d0direct == null || d1direct == null) continue;

                // For faces meeting at 90 degrees, the sum lies at 45 degrees to each face. For
                // faces that continue flat across the edge, the two directions cancel and the
                // sample is skipped.
                Vector3d opening = d0direct.Value + d1direct.Value;
                if (opening.Length < 1e-9) continue; // opposed directions
                opening.Unitize();

                bool? concaveAtCorner = ConcavityVote(brep, pt, opening, r, tol);

                if (concaveAtCorner == true)
                {
                    concaveVotes++;
                    if (concave == null)
                    {
                        concave = new CornerInfo { Opening = opening, D0 = d0direct.Value, D1 = d1direct.Value };
                    }
                }
                else if (concaveAtCorner == false)
                {
                    convexVotes++;
                }
            }
            // Samples that are undecided count for neither side. One concave vote with two
            // undecided passes, but one concave and one convex fails.
            if (concave == null || concaveVotes <= convexVotes) return null; // convex or mixed

            // The ends follow the edge's own direction here; CuttersForAxis flips them afterwards
            // if needed.
            concave.P0 = p0;
            concave.P1 = p1;
            concave.Axis = axis;
            concave.Len = len;
            return concave;
        }

        // One test at a region's end: probe slightly beyond the end along
        // outDir, at two offsets toward the cutter center. Any probe inside
        // the material means the end is enclosed.
        static bool EndIsOpen(
            Brep brep, Point3d endPt, Vector3d outDir,
            Vector3d centerOff, double r, double tol)
        {
            // With r = 1.5875 and tol 0.001, s = max(0.05, 0.396875) = 0.396875 past the end. The
            // probes sit at the full cutter-center offset and at half of it.
            double s = Math.Max(50.0 * tol, 0.25 * r);
            foreach (double frac in new[] { 1.0, 0.5 })
            {
                Point3d probe = endPt + outDir * s + centerOff * frac;
                if (brep.IsPointInside(probe, tol, false))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns a cylinder of radius r whose axis runs parallel to the corner edge, offset by
        /// the computed center.
        /// </summary>
        static Brep BuildCutter(
            CornerInfo info, double r, double overcut, string style,
            Vector3d tboneAxis, double tol, Brep brep)
        {
            // Overcut moves the cutter center back toward the corner.
            Vector3d center;
            if (style == "Tbone")
            {
                // For Tbone, the stem is whichever face direction lies closer to tboneAxis; the
                // center sits r along that face, minus the overcut along Opening.
                Vector3d stem = Math.Abs(info.D0 * tboneAxis) >= Math.Abs(info.D1 * tboneAxis)
                    ? info.D0 : info.D1;
                center = stem * r - info.Opening * overcut;
            }
            else
            {
                // With r = 1.5875 and overcut 0.2, the center lies 1.3875 along Opening.
                center = info.Opening * (r - overcut); // material-side center leaves distance r to both walls
            }

            // Ends that face open space get a small stub so the cut clears
            // the surface; ends proven enclosed stay flush.
            double stub = info.Len * 0.02 + 50.0 * tol;
            double extendP0 = stub;
            double extendP1 = stub;
            // Without a Brep, both ends get the stub.
            if (brep != null)
            {
                extendP0 = EndIsOpen(brep, info.P0, -info.Axis, center, r, tol) ? stub : 0.0;
                extendP1 = EndIsOpen(brep, info.P1, info.Axis, center, r, tol) ? stub : 0.0;
            }
            // The cylinder starts extendP0 behind P0 and runs totalLen along Axis. For example,
            // Len 20 with both ends open gives 20.9.
            Point3d start = info.P0 - info.Axis * extendP0 + center;
            double totalLen = info.Len + extendP0 + extendP1;

            // The plane's normal is Axis, so the circle lies across the edge and the cylinder's
            // height runs along it.
            var plane = new Plane(start, info.Axis);
            var circle = new Circle(plane, r);
            var cylinder = new Cylinder(circle, totalLen);
            return cylinder.ToBrep(true, true); // cap both ends - clean capped solid
        }

        /// <summary>
        /// Removing the component along the axis gives collinear edges the same key. Axis must be
        /// unit length for this to hold, and CandidateAxes unitizes it. Positions are rounded to
        /// cells of 10 * tol, which is 0.01 for tol 0.001.
        /// </summary>
        static Tuple<long, long, long> PerpKey(Point3d p0, Vector3d axis, double tol)
        {
            Vector3d v = new Vector3d(p0);
            Vector3d perp = v - axis * (v * axis);
            double s = 10.0 * tol;
            return Tuple.Create(
                (long)Math.Round(perp.X / s),
                (long)Math.Round(perp.Y / s),
                (long)Math.Round(perp.Z / s));
        }

        /// <summary>
        /// Returns one cutter per merged run of concave corners. parallel counts every linear edge
        /// within tolerance of the axis, concave or not, and is used only for reporting.
        /// </summary>
        public static List<Brep> CuttersForAxis(
            Brep brep, Vector3d cutAxis, double angleTol, double tol,
            double r, double overcut, string style, Vector3d tboneAxis,
            out int parallel)
        {
            var result = new List<Brep>();
            var groups = new Dictionary<Tuple<long, long, long>, List<CornerInfo>>();
            var groupOrder = new List<Tuple<long, long, long>>();
            parallel = 0;
            // angleTol is in radians here.
            double cosTol = Math.Cos(angleTol);

            foreach (BrepEdge edge in brep.Edges)
            {
                Vector3d ed = edge.PointAtEnd - edge.PointAtStart;
                if (ed.Length > tol)
                {
                    ed.Unitize();
                    if (Math.Abs(ed * cutAxis) >= cosTol && edge.IsLinear(tol))
                    {
                        parallel++;
                    }
                }
                CornerInfo info = AnalyzeEdge(brep, edge, cutAxis, angleTol, tol, r);
                if (info == null) continue;

                // Orient consistently so the along-axis extent math works.
                if (info.Axis * cutAxis < 0)
                {
                    Point3d t = info.P0; info.P0 = info.P1; info.P1 = t;
                    info.Axis = -info.Axis;
                }

                // Keys come from the lower end; all points on one line share the same
                // perpendicular part.
                Tuple<long, long, long> key = PerpKey(info.P0, cutAxis, tol);
                List<CornerInfo> list;
                if (!groups.TryGetValue(key, out list))
                {
                    list = new List<CornerInfo>();
                    groups[key] = list;
                    groupOrder.Add(key);
                }

                // Edges that share a perpendicular position and touch or
                // overlap along the axis become ONE cutter from the union's
                // lowest end to its highest end.
                bool merged = false;
                foreach (CornerInfo existing in list)
                {
                    Vector3d axis = existing.Axis;
                    Point3d p0 = existing.P0;
                    // tt0 and tt1 are the new edge's ends measured along the existing corner from
                    // its P0. With existing Len 10, tt0 = 10.005, tt1 = 15 and tol 0.001, the gap
                    // is within 0.01, so the corner becomes 0 to 15 with Len 15.
                    double tt0 = (info.P0 - p0) * axis;
                    double tt1 = (info.P1 - p0) * axis;
                    if (tt0 > existing.Len + 10.0 * tol) continue; // gap
                    if (tt1 < -10.0 * tol) continue;
                    double u0 = Math.Min(0.0, tt0);
                    double u1 = Math.Max(existing.Len, tt1);
                    // The merged corner keeps the Opening, D0 and D1 of the corner already in the
                    // list. Only the first entry that matches absorbs the new edge.
                    existing.P0 = p0 + axis * u0;
                    existing.P1 = p0 + axis * u1;
                    existing.Len = u1 - u0;
                    merged = true;
                    break;
                }
                if (!merged)
                {
                    list.Add(info);
                }
            }

            // Dictionary enumeration order is not guaranteed, so groupOrder keeps the cutters in
            // the order their lines were first met.
            foreach (Tuple<long, long, long> key in groupOrder)
            {
                foreach (CornerInfo info in groups[key])
                {
                    Brep c = BuildCutter(info, r, overcut, style, tboneAxis, tol, brep);
                    if (c != null) result.Add(c);
                }
            }
            return result;
        }

        public static List<Brep> RobustDifference(
            Brep brep, List<Brep> cutters, double tol, out bool ok)
        {
            // Fast path: one boolean op with all cutters.
            Brep[] combined = Brep.CreateBooleanDifference(new[] { brep }, cutters, tol);
            if (combined != null && combined.Length > 0)
            {
                ok = true;
                return combined.ToList();
            }

            // Slow path: cut one at a time; lenient when a stage fails so a
            // single bad cutter can't kill the whole part.
            Brep acc = brep;
            var extraPieces = new List<Brep>();
            ok = false;
            // Each cutter is tried at tol and then at 10 * tol. A cutter that still fails is
            // skipped and acc stays as it was. Only the first piece continues through later
            // stages, and ok ends true if at least one stage succeeded.
            foreach (Brep cutter in cutters)
            {
                Brep[] result = Brep.CreateBooleanDifference(new[] { acc }, new[] { cutter }, tol);
                if (result == null || result.Length == 0)
                {
                    result = Brep.CreateBooleanDifference(new[] { acc }, new[] { cutter }, tol * 10.0);
                }
                if (result != null && result.Length > 0)
                {
                    acc = result[0];
                    extraPieces.AddRange(result.Skip(1));
                    ok = true;
                }
            }
            // If every stage fails, this returns just the unchanged input with ok false.
            var pieces = new List<Brep> { acc };
            pieces.AddRange(extraPieces);
            return pieces;
        }

        // Candidate cut axes for an object. Explicit axis = exactly that one.
        // Auto: try detections until one yields concave corners.
        public static List<Vector3d> CandidateAxes(Brep brep, string axisMode, double tol)
        {
            // The helper drops null, zero-length and near-parallel axes; |dot| > 0.999 is about
            // 2.6 degrees, either sign.
            var outList = new List<Vector3d>();
            Action<Vector3d?> add = a =>
            {
                if (a == null) return;
                var v = a.Value;
                if (!v.Unitize()) return;
                foreach (Vector3d existing in outList)
                {
                    if (Math.Abs(v * existing) > 0.999) return;
                }
                outList.Add(v);
            };
            // An explicit mode yields a single axis, X, Y or Z, with no detection.
            if (axisMode != "Auto")
            {
                add(AxisVec(axisMode));
                return outList;
            }
            Vector3d? slab = DetectSlabAxis(brep, tol);
            Vector3d? thin = BboxThinAxis(brep);
            // When slab and bounding-box axes agree within about 8.1 degrees (|dot| > 0.99), only
            // that axis is tried. Otherwise, up to five axes are tried in the order thin, slab, Z,
            // Y, X.
            if (slab != null && thin != null && Math.Abs(slab.Value * thin.Value) > 0.99)
            {
                add(slab);
                return outList;
            }
            add(thin);
            add(slab);
            add(Vector3d.ZAxis);
            add(Vector3d.YAxis);
            add(Vector3d.XAxis);
            if (outList.Count == 0) outList.Add(Vector3d.ZAxis);
            return outList;
        }

        /// <summary>
        /// Matches a world axis in either sign within about 2.6 degrees. Other axes print as
        /// components, for example "(0.71,0.71,0.00)".
        /// </summary>
        public static string AxisLabel(Vector3d a)
        {
            if (Math.Abs(a * Vector3d.ZAxis) > 0.999) return "Z";
            if (Math.Abs(a * Vector3d.YAxis) > 0.999) return "Y";
            if (Math.Abs(a * Vector3d.XAxis) > 0.999) return "X";
            return string.Format("({0:0.00},{1:0.00},{2:0.00})", a.X, a.Y, a.Z);
        }
    }

    public class DogboneDaddyCommand : Command
    {
        public DogboneDaddyCommand()
        {
            Instance = this;
        }

        public static DogboneDaddyCommand Instance { get; private set; }

        public override string EnglishName => "DogboneDaddy";
        /// <summary>
        /// Rhino identifies the command by this fixed Guid.
        /// </summary>
        public override Guid Id => new Guid("35fa1908-1f77-446d-b9db-70013115ac0c");

        /// <summary>
        /// Reads the remembered options, loops until Enter, then lets the user pick parts. It saves
        /// the chosen options and dogbones each solid, replacing it in the document.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Fixed tolerances - no prompt ever. Absolute from the document,
            // angle compiled in.
            double tol = doc.ModelAbsoluteTolerance;
            PersistentSettings settings = DogboneDaddyPlugIn.Instance.Settings;

            // The diameter seeds the ToolDiameter option and is halved only after the loop.
            double diameter = DogboneCore.DefaultToolDiameter(doc);
            // The -1 defaults mark a value that was never saved. A diameter of 0.125 saved in
            // inches reloads as 3.175 in a millimeter document.
            int savedUnits = settings.GetInteger("ToolDiameterUnits", -1);
            double savedDiam = settings.GetDouble("ToolDiameter", -1.0);
            if (savedDiam > 0 && savedUnits >= 0)
            {
                diameter = savedDiam * RhinoMath.UnitScale((UnitSystem)savedUnits, doc.ModelUnitSystem);
            }
            // A negative saved overcut becomes 0.
            double overcut = Math.Max(0.0, settings.GetDouble("Overcut", 0.0));
            // Clamp turns a stale or out-of-range index into 0, the first list entry.
            int styleIdx = Clamp(settings.GetInteger("Style", 0), DogboneCore.Styles.Length);
            int cutIdx = Clamp(settings.GetInteger("CutAxis", 0), DogboneCore.CutAxes.Length);
            int tboneIdx = Clamp(settings.GetInteger("TboneAlong", 0), DogboneCore.TboneAxes.Length);

            // --- settings loop: set options, Enter picks the parts --------

            var diamOpt = new OptionDouble(diameter, tol, 1e6);
            var overOpt = new OptionDouble(overcut, 0.0, 1e6);
            GetResult optRes;

            var go = new GetOption();
            go.SetCommandPrompt("Dogbone settings - set options, then press Enter to pick parts");
            // Without this, pressing Enter would not end the loop with GetResult.Nothing.
            go.AcceptNothing(true);

            while (true)
            {
                // Options are rebuilt on every pass so each list shows its currently chosen entry.
                go.ClearCommandOptions();
                go.AddOptionDouble("ToolDiameter", ref diamOpt);
                go.AddOptionDouble("Overcut", ref overOpt);
                int iStyle = go.AddOptionList("Style", DogboneCore.Styles, styleIdx);
                int iCut = go.AddOptionList("CutAxis", DogboneCore.CutAxes, cutIdx);
                int iTbone = go.AddOptionList("TboneAlong", DogboneCore.TboneAxes, tboneIdx);

                optRes = go.Get();

                // Enter, Escape or any other non-option result leaves the loop.
                if (optRes != GetResult.Option)
                {
                    break;
                }
                CommandLineOption opt = go.Option();
                if (opt.Index == iStyle)
                {
                    styleIdx = opt.CurrentListOptionIndex;
                }
                else if (opt.Index == iCut)
                {
                    cutIdx = opt.CurrentListOptionIndex;
                }
                else if (opt.Index == iTbone)
                {
                    tboneIdx = opt.CurrentListOptionIndex;
                }
                // any other option is value-backed - values are read back
                // after the loop
            }

            // Only Enter goes on to selection; Escape returns here and nothing is saved.
            if (optRes != GetResult.Nothing)
            {
                return Result.Cancel;
            }

            var getParts = new GetObject();
            getParts.SetCommandPrompt("Select closed polysurfaces to dogbone");
            // Extrusions can also be picked; any object whose reference yields no Brep is skipped
            // in the loop below.
            getParts.GeometryFilter = ObjectType.Brep | ObjectType.Extrusion;
            getParts.GroupSelect = true;
            getParts.SubObjectSelect = false;
            // Needs at least one object and sets no upper limit.
            GetResult pick = getParts.GetMultiple(1, 0);
            if (pick != GetResult.Object)
            {
                return Result.Cancel;
            }

            // --- values chosen ---------------------------------------------

            diameter = diamOpt.CurrentValue;
            overcut = overOpt.CurrentValue;
            // The core works with the cutter radius: a 3.175 diameter gives a radius of 1.5875.
            double radius = diameter * 0.5;
            string style = DogboneCore.Styles[styleIdx];
            string cutAxisName = DogboneCore.CutAxes[cutIdx];
            Vector3d tboneAxis = DogboneCore.AxisVec(DogboneCore.TboneAxes[tboneIdx]);
            double angleTol = RhinoMath.ToRadians(DogboneCore.AngleTolDeg);

            // Settings are saved only after a successful pick. The diameter is stored together
            // with the current unit system so a later run can convert it.
            settings.SetDouble("ToolDiameter", diameter);
            settings.SetInteger("ToolDiameterUnits", (int)doc.ModelUnitSystem);
            settings.SetDouble("Overcut", overcut);
            settings.SetInteger("Style", styleIdx);
            settings.SetInteger("CutAxis", cutIdx);
            settings.SetInteger("TboneAlong", tboneIdx);

            int totalCorners = 0;
            int modified = 0;
            int skippedOpen = 0;
            int booleanFails = 0;
            // The progress meter is shown only when more than one object is picked.
            bool progress = getParts.ObjectCount > 1;
            if (progress)
            {
                Rhino.UI.StatusBar.ShowProgressMeter(0, getParts.ObjectCount, "Dogbone Daddy", true, true);
            }
            // The finally block hides the meter even if processing throws.
            try
            {
                for (int i = 0; i < getParts.ObjectCount; i++)
                {
                    if (progress)
                    {
                        Rhino.UI.StatusBar.UpdateProgressMeter(i, true);
                    }
                    ObjRef objRef = getParts.Object(i);
                    Brep brep = objRef.Brep();
                    if (brep == null) continue;

                    // Open polysurfaces are counted for the summary and left untouched.
                    if (!brep.IsSolid)
                    {
                        skippedOpen++;
                        RhinoApp.WriteLine("  Object {0}: not a closed solid - skipped.", i + 1);
                        continue;
                    }

                    var candidates = DogboneCore.CandidateAxes(brep, cutAxisName, tol);
                    List<Brep> cutters = null;
                    // chosenAxis is only for the report; it is overwritten when an axis yields
                    // cutters.
                    Vector3d chosenAxis = candidates.Count > 0 ? candidates[0] : Vector3d.ZAxis;
                    int parallel = 0;
                    // The first axis that produces any cutter wins, and the remaining axes are not
                    // tried.
                    foreach (Vector3d cand in candidates)
                    {
                        int p;
                        List<Brep> got = DogboneCore.CuttersForAxis(
                            brep, cand, angleTol, tol, radius, overcut, style, tboneAxis, out p);
                        if (got.Count > 0)
                        {
                            cutters = got;
                            chosenAxis = cand;
                            parallel = p;
                            break;
                        }
                    }
                    if (cutters == null)
                    {
                        RhinoApp.WriteLine("  Object {0}: no concave corners (axes tried: {1}).",
                            i + 1, string.Join(", ", candidates.Select(DogboneCore.AxisLabel)));
                        continue;
                    }

                    bool boolOk;
                    List<Brep> pieces = DogboneCore.RobustDifference(brep, cutters, tol, out boolOk);
                    // RobustDifference returns ok false only when no cutter could be applied, so
                    // partial success still counts as modified.
                    if (!boolOk || pieces == null || pieces.Count == 0)
                    {
                        booleanFails++;
                        RhinoApp.WriteLine("  Object {0}: boolean failed - left unchanged.", i + 1);
                        continue;
                    }

                    // Replace in place; pieces beyond the first (split
                    // products) are added as new objects with the original's
                    // attributes so nothing is silently lost.
                    RhinoObject ro = objRef.Object();
                    // Replace keeps the object's id and attributes; extra pieces get a duplicate
                    // of the attributes, or defaults when there is no object.
                    doc.Objects.Replace(objRef.ObjectId, pieces[0]);
                    for (int k = 1; k < pieces.Count; k++)
                    {
                        doc.Objects.AddBrep(pieces[k], ro != null ? ro.Attributes.Duplicate() : null);
                    }

                    // Counts cutters, so a merged run of corners counts once. In the slow path, a
                    // cutter whose stage failed is still counted.
                    totalCorners += cutters.Count;
                    modified++;
                    RhinoApp.WriteLine("  Object {0}: {1} dogbone(s) on cut axis {2} ({3} parallel edges scanned).",
                        i + 1, cutters.Count, DogboneCore.AxisLabel(chosenAxis), parallel);
                }
            }
            finally
            {
                if (progress)
                {
                    Rhino.UI.StatusBar.HideProgressMeter();
                }
            }

            doc.Views.Redraw();

            // With no corners added, the result is Failure if any boolean failed, and Nothing
            // otherwise.
            if (totalCorners == 0)
            {
                RhinoApp.WriteLine("Dogbone Daddy: no interior corners found. See the per-object notes above for which cut axes were tried.");
                return booleanFails > 0 ? Result.Failure : Result.Nothing;
            }

            string summary = string.Format("Dogbone Daddy: added {0} relief(s) across {1} object(s).",
                totalCorners, modified);
            if (skippedOpen > 0) summary += string.Format("  Skipped {0} open polysurface(s).", skippedOpen);
            if (booleanFails > 0) summary += string.Format("  {0} boolean failure(s).", booleanFails);
            RhinoApp.WriteLine(summary);

            return Result.Success;
        }

        /// <summary>
        /// Returns v when it is a valid index below n; otherwise returns 0.
        /// </summary>
        static int Clamp(int v, int n)
        {
            return (v >= 0 && v < n) ? v : 0;
        }
    }
}
