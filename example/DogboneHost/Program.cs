// A short example host: it loads the DogboneDaddy plug-in into the RhinoCommon stand-in, makes a
// document of extruded parts from its arguments, and runs each line of standard input on the
// command line.
using DogboneDaddy;
using Rhino;
using Rhino.Geometry;
using System;
using System.Globalization;
using System.Linq;

static class Program
{
    const string Usage = "usage: DogboneHost [--units NAME] PROFILE HEIGHT [PROFILE HEIGHT ...]"
        + "  (PROFILE: \"x,y,z x,y,z x,y,z ...\", at least three corners)";

    static int Main(string[] args)
    {
        // Millimetres unless the first two arguments are --units and a unit name.
        var units = UnitSystem.Millimeters;
        int first = 0;
        Extrusion[] parts;
        try
        {
            if (args.Length > 1 && args[0] == "--units")
            {
                // Enum.TryParse ignores case and also takes numbers, so "inches" and "8" both give
                // Inches, while "7" parses but IsDefined rejects it.
                if (!Enum.TryParse(args[1], true, out units) || !Enum.IsDefined(units))
                {
                    throw new FormatException();
                }
                first = 2;
            }
            int count = (args.Length - first) / 2;
            // The remaining arguments come in profile-height pairs, so none at all, or an odd one
            // left over, is a usage error.
            if (count == 0 || (args.Length - first) % 2 != 0)
            {
                throw new FormatException();
            }
            // Part throws FormatException for any bad profile or height, which leads to the usage
            // message.
            parts = Enumerable.Range(0, count)
                .Select(i => Part(args[first + 2 * i], args[first + 2 * i + 1]))
                .ToArray();
        }
        catch (FormatException)
        {
            Console.Error.WriteLine(Usage);
            return 2;
        }

        // As the host does when it loads a plug-in: the plug-in, then its command.
        new DogboneDaddyPlugIn();
        // The base constructor of Command registers the command on the command line by its English
        // name.
        new DogboneDaddyCommand();

        // Create also makes this the active document, which the object prompts read to number the
        // objects.
        RhinoDoc doc = RhinoDoc.Create(null);
        doc.ModelUnitSystem = units;
        doc.ModelAbsoluteTolerance = 0.001;
        for (int i = 0; i < parts.Length; i++)
        {
            // Objects are added in order, so the printed number i + 1 is the number an object
            // prompt accepts.
            doc.Objects.AddExtrusion(parts[i]);
            BoundingBox box = parts[i].ToBrep().GetBoundingBox(true);
            Console.WriteLine("Object {0}: extrusion from {1} to {2} ({3})", i + 1, Text(box.Min), Text(box.Max), units);
        }

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // A prompt that runs out of words on this line reads more lines of standard input, so
            // the loop resumes after whatever the command consumed.
            RhinoApp.RunScript(line, true);
        }
        return 0;
    }

    static Extrusion Part(string profile, string height)
    {
        // Corners are separated by spaces and their coordinates by commas, as in "0,0,0 10,0,0
        // 10,5,0".
        Point3d[] points = profile.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(corner =>
        {
            double[] xyz = corner.Split(',').Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();
            return xyz.Length == 3 ? new Point3d(xyz[0], xyz[1], xyz[2]) : throw new FormatException();
        }).ToArray();
        if (points.Length < 3)
        {
            throw new FormatException();
        }
        // Create gives null for a profile with no area, such as three corners on one line.
        return Extrusion.Create(new PolylineCurve(points), double.Parse(height, CultureInfo.InvariantCulture), true)
            ?? throw new FormatException();
    }

    static string Text(Point3d p) => string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", p.X, p.Y, p.Z);
}
