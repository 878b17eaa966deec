using DogboneDaddy;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.IO;
using System.Linq;
using Xunit;

// One class, so the tests never run in parallel: the host's command line is static.
public class DogboneDaddyCommandTests
{
    const string LPlate = "0,0 60,0 60,20 20,20 20,60 0,60";

    // As the host loads the plug-in: the plug-in, then its command.
    public DogboneDaddyCommandTests()
    {
        new DogboneDaddyPlugIn();
        new DogboneDaddyCommand();
    }

    // A document of parts extruded along Z, each profile "x,y x,y ...".
    static RhinoDoc Doc(params string[] profiles)
    {
        RhinoDoc doc = RhinoDoc.Create(null);
        foreach (string profile in profiles)
        {
            var points = profile.Split(' ').Select(c => c.Split(',').Select(double.Parse).ToArray())
                .Select(c => new Point3d(c[0], c[1], 0));
            doc.Objects.AddExtrusion(Extrusion.Create(new PolylineCurve(points), 12, true));
        }
        return doc;
    }

    // Runs a script as the host does, with no more typed input; gives what it wrote.
    static string Run(string script)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        Console.SetIn(new StringReader(""));
        Assert.True(RhinoApp.RunScript(script, false));
        return output.ToString();
    }

    static bool Inside(RhinoDoc doc, int number, double x, double y, double z = 6)
    {
        GeometryBase g = doc.Objects.ElementAt(number - 1).Geometry;
        Brep brep = g as Brep ?? ((Extrusion)g).ToBrep();
        return brep.IsPointInside(new Point3d(x, y, z), doc.ModelAbsoluteTolerance, false);
    }

    [Fact]
    public void BisectorReliefIsCutIntoTheInteriorCorner()
    {
        RhinoDoc doc = Doc(LPlate);
        Assert.True(Inside(doc, 1, 19.8, 21.5) && Inside(doc, 1, 21.5, 19.8));

        string output = Run("DogboneDaddy _Enter 1");

        Assert.Contains("  Object 1: 1 dogbone(s) on cut axis Z (6 parallel edges scanned).", output);
        Assert.Contains("Dogbone Daddy: added 1 relief(s) across 1 object(s).", output);
        Assert.False(Inside(doc, 1, 19.8, 21.5));
        Assert.False(Inside(doc, 1, 21.5, 19.8));
        Assert.True(Inside(doc, 1, 19.5, 19.5));
        Assert.True(Inside(doc, 1, 10, 10));
    }
}
