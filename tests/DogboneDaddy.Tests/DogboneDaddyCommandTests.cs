/*
 * Tests drive the DogboneDaddy command through the host's script runner against new millimetre
 * documents of extruded profiles. Each test reads the printed report and probes points near the
 * L-plate's inner corner at (20,20) to see whether material was cut away. The constructor loads
 * the plug-in and command, Doc and Add build the parts, Run captures the console around one
 * script, and Inside probes the resulting solid. The tests share the static command line and
 * console, so they live in one class.
 */
using DogboneDaddy;
using Rhino;
using Rhino.Geometry;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

// One class, so the tests never run in parallel: the host's command line is static.
public class DogboneDaddyCommandTests
{
    /// <summary>
    /// Six vertices of a 60 by 60 square with a 40 by 40 notch removed, which leaves exactly one
    /// concave corner, at (20,20).
    /// </summary>
    const string LPlate = "0,0,0 60,0,0 60,20,0 20,20,0 20,60,0 0,60,0";

    // As the host loads the plug-in: the plug-in, then its command.
    public DogboneDaddyCommandTests()
    {
        new DogboneDaddyPlugIn();
        new DogboneDaddyCommand();
    }

    // A millimetre document of capped parts, each profile "x,y,z x,y,z ..." extruded by 12.
    static RhinoDoc Doc(params string[] profiles)
    {
        RhinoDoc doc = RhinoDoc.Create(null);
        foreach (string profile in profiles)
        {
            Add(doc, profile, true);
        }
        return doc;
    }

    static void Add(RhinoDoc doc, string profile, bool cap)
    {
        // Points are separated by spaces and coordinates by commas, parsed with the invariant
        // culture so the text reads the same on any locale; each point needs three numbers or the
        // indexing throws.
        var points = profile.Split(' ').Select(c => c.Split(',').Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray())
            .Select(c => new Point3d(c[0], c[1], c[2]));
        // Passing cap as false gives an open extrusion, which the command reports as skipped.
        doc.Objects.AddExtrusion(Extrusion.Create(new PolylineCurve(points), 12, cap));
    }

    // Runs a script as the host does, with no more typed input; gives what it wrote.
    static string Run(string script)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        // An empty reader means any prompt beyond the script finds no typed input.
        Console.SetIn(new StringReader(""));
        Assert.True(RhinoApp.RunScript(script, false));
        return output.ToString();
    }

    /// <summary>
    /// Numbers count from 1 in the order the parts were added, the same numbers typed at the pick
    /// prompt.
    /// </summary>
    static GeometryBase Geometry(RhinoDoc doc, int number) => doc.Objects.ElementAt(number - 1).Geometry;

    static bool Inside(RhinoDoc doc, int number, double x, double y, double z = 6)
    {
        GeometryBase g = Geometry(doc, number);
        // A cut part comes back as a Brep while an untouched one stays an Extrusion, so both are
        // turned into a Brep before probing; z defaults to 6, half the thickness of 12.
        Brep brep = g as Brep ?? ((Extrusion)g).ToBrep();
        return brep.IsPointInside(new Point3d(x, y, z), doc.ModelAbsoluteTolerance, false);
    }

    [Fact]
    public void BisectorReliefIsCutIntoTheInteriorCorner()
    {
        RhinoDoc doc = Doc(LPlate);
        // Both points sit in material just beside the corner, one on each arm, before any cut.
        Assert.True(Inside(doc, 1, 19.8, 21.5) && Inside(doc, 1, 21.5, 19.8));

        string output = Run("DogboneDaddy _Enter 1");

        Assert.Contains("  Object 1: 1 dogbone(s) on cut axis Z (6 parallel edges scanned).", output);
        Assert.Contains("Dogbone Daddy: added 1 relief(s) across 1 object(s).", output);
        Assert.False(Inside(doc, 1, 19.8, 21.5));
        Assert.False(Inside(doc, 1, 21.5, 19.8));
        Assert.True(Inside(doc, 1, 19.5, 19.5));
        Assert.True(Inside(doc, 1, 10, 10));
    }

    [Fact]
    public void TboneReliefSitsOnTheWallAlongTheChosenAxis()
    {
        RhinoDoc doc = Doc(LPlate);
        Run("DogboneDaddy Style=Tbone TboneAlong=X _Enter 1");
        // Along X the relief removes (21.5,19.0) and keeps (19.0,21.5); along Y the result is the
        // reverse.
        Assert.False(Inside(doc, 1, 21.5, 19.0));
        Assert.True(Inside(doc, 1, 19.0, 21.5));

        doc = Doc(LPlate);
        Run("DogboneDaddy Style=Tbone TboneAlong=Y _Enter 1");
        Assert.True(Inside(doc, 1, 21.5, 19.0));
        Assert.False(Inside(doc, 1, 19.0, 21.5));
    }

    [Fact]
    public void OvercutMovesTheReliefDeeperPastTheCorner()
    {
        RhinoDoc doc = Doc(LPlate);
        Run("DogboneDaddy _Enter 1");
        Assert.True(Inside(doc, 1, 19.75, 19.75));

        doc = Doc(LPlate);
        Run("DogboneDaddy Overcut=0.5 _Enter 1");
        // An overcut of 0.5 reaches (19.75,19.75), which the default run leaves in material.
        Assert.False(Inside(doc, 1, 19.75, 19.75));
    }

    [Fact]
    public void AutoFindsThePartsOwnAxisAndAnExplicitAxisIsTheOnlyOneSearched()
    {
        // The L-plate standing on its side: a YZ profile extruded along X.
        RhinoDoc doc = Doc("0,0,0 0,60,0 0,60,20 0,20,20 0,20,60 0,0,60");
        Assert.Contains("  Object 1: 1 dogbone(s) on cut axis X (6 parallel edges scanned).", Run("DogboneDaddy _Enter 1"));
        Assert.False(Inside(doc, 1, 6, 19.8, 21.5));
        Assert.True(Inside(doc, 1, 6, 19.5, 19.5));

        doc = Doc(LPlate);
        // With an explicit axis only Y is searched, so the plate extruded along Z gets no cut and
        // stays an Extrusion.
        Assert.Contains("  Object 1: no concave corners (axes tried: Y).", Run("DogboneDaddy CutAxis=Y _Enter 1"));
        Assert.IsType<Extrusion>(Geometry(doc, 1));
    }

    [Fact]
    public void SettingsAreRememberedAcrossRunsAndUnitsButNotOnEscape()
    {
        RhinoDoc doc = Doc(LPlate);
        doc.ModelUnitSystem = UnitSystem.Inches;
        // A stored Style of 7 still shows as Bisector in the prompt.
        DogboneDaddyPlugIn.Instance.Settings.SetInteger("Style", 7);
        const string Defaults = "( ToolDiameter=0.125 Overcut=0 Style=Bisector CutAxis=Auto TboneAlong=X ):";
        // Escape after changing options cancels the run, so the next prompt still shows the
        // defaults.
        Assert.Contains(Defaults, Run("DogboneDaddy ToolDiameter=0.25 Style=Tbone Escape 1"));
        Assert.Contains(Defaults, Run("DogboneDaddy"));
        Assert.IsType<Extrusion>(Geometry(doc, 1));

        Run("DogboneDaddy ToolDiameter=0.25 Style=Tbone CutAxis=Z TboneAlong=Y _Enter 1");
        Assert.Contains("( ToolDiameter=0.25 Overcut=0 Style=Tbone CutAxis=Z TboneAlong=Y ):", Run("DogboneDaddy"));
        // In a new millimetre document the stored 0.25 inch tool reads as 0.25 × 25.4 = 6.35.
        Doc();
        Assert.Contains("( ToolDiameter=6.35 Overcut=0 Style=Tbone CutAxis=Z TboneAlong=Y ):", Run("DogboneDaddy"));
    }

    [Fact]
    public void EachPickedPartIsReportedAndOnlyClosedPartsWithInteriorCornersAreCut()
    {
        RhinoDoc doc = Doc();
        Add(doc, LPlate, false);
        Add(doc, "0,0,0 20,0,0 20,20,0 0,20,0", true);
        Add(doc, LPlate, true);
        Add(doc, LPlate, true);

        string output = Run("DogboneDaddy _Enter 1,2,3");

        Assert.Contains("  Object 1: not a closed solid - skipped.", output);
        Assert.Contains("  Object 2: no concave corners (axes tried: Z).", output);
        Assert.Contains("  Object 3: 1 dogbone(s) on cut axis Z (6 parallel edges scanned).", output);
        // Only the open part counts as skipped; the square part has no concave corner and adds
        // nothing.
        Assert.Contains("Dogbone Daddy: added 1 relief(s) across 1 object(s).  Skipped 1 open polysurface(s).", output);
        Assert.False(Inside(doc, 3, 19.8, 21.5));
        Assert.True(Inside(doc, 4, 19.8, 21.5));
        Assert.IsType<Extrusion>(Geometry(doc, 1));
        Assert.IsType<Extrusion>(Geometry(doc, 2));
    }

    [Fact]
    public void AToolBelowTheToleranceIsAskedAgainAndEscapeAtThePickCancels()
    {
        RhinoDoc doc = Doc(LPlate);
        Assert.DoesNotContain("Dogbone Daddy:", Run("DogboneDaddy _Enter Escape"));
        Assert.IsType<Extrusion>(Geometry(doc, 1));

        string output = Run("DogboneDaddy ToolDiameter=0 ToolDiameter=5 _Enter 1");
        // A diameter of 0 is refused and the prompt repeats with the 3.175 default; the second
        // value, 5, then cuts out (19.5,22.5).
        Assert.Equal(2, output.Split("ToolDiameter=3.175 ").Length - 1);
        Assert.False(Inside(doc, 1, 19.5, 22.5));
    }
}
