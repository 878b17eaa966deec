// Stand-in for the Rhino host and its RhinoCommon SDK: units, settings, the document and the
// command line, written from the DogboneDaddy plug-in's calls. Not Rhino's code.
using Rhino.Commands;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rhino
{
    public enum UnitSystem : byte
    {
        Millimeters = 2,
        Centimeters = 3,
        Meters = 4,
        Inches = 8,
        Feet = 9
    }

    public static class RhinoMath
    {
        public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

        // The factor that turns a length in `from` into `to`. A unit system the stand-in does not
        // know has no scale.
        public static double UnitScale(UnitSystem from, UnitSystem to) => Millimeters(from) / Millimeters(to);

        static double Millimeters(UnitSystem units)
        {
            switch (units)
            {
                case UnitSystem.Millimeters: return 1.0;
                case UnitSystem.Centimeters: return 10.0;
                case UnitSystem.Meters: return 1000.0;
                case UnitSystem.Inches: return 25.4;
                case UnitSystem.Feet: return 304.8;
                default: return double.NaN;
            }
        }
    }

    // Held in memory for the session.
    public class PersistentSettings
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public int GetInteger(string key, int defaultValue) =>
            values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;

        public double GetDouble(string key, double defaultValue) =>
            values.TryGetValue(key, out object v) && v is double d ? d : defaultValue;

        public void SetInteger(string key, int value) => values[key] = value;

        public void SetDouble(string key, double value) => values[key] = value;
    }

    public class RhinoDoc
    {
        RhinoDoc()
        {
        }

        public static RhinoDoc ActiveDoc { get; private set; }

        // The template is not used.
        public static RhinoDoc Create(string modelTemplateFileName) => ActiveDoc = new RhinoDoc();

        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
        public ObjectTable Objects { get; } = new ObjectTable();
        public ViewTable Views { get; } = new ViewTable();
    }

    // The command line: commands register here, and prompts take their answers from the rest of
    // the script, then from standard input.
    public static class RhinoApp
    {
        static readonly Dictionary<string, Command> commands =
            new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);
        static readonly Queue<string> scriptWords = new Queue<string>();
        static bool echoWords;

        internal static void Register(Command command) => commands[command.EnglishName] = command;

        public static void WriteLine(string message) => Console.WriteLine(message);

        public static void WriteLine(string format, params object[] args) =>
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, format, args));

        public static bool RunScript(string script, bool echo)
        {
            string[] words = script.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return false;
            }
            string name = words[0].TrimStart('_', '-');
            if (!commands.TryGetValue(name, out Command command))
            {
                WriteLine("Unknown command: " + name);
                return false;
            }
            scriptWords.Clear();
            foreach (string word in words.Skip(1))
            {
                scriptWords.Enqueue(word);
            }
            echoWords = echo;
            RunMode mode = words[0].TrimStart('_').StartsWith('-') ? RunMode.Scripted : RunMode.Interactive;
            command.Run(RhinoDoc.ActiveDoc, mode);
            return true;
        }

        // The next answer to a prompt: Enter is "", Escape and the end of input are null.
        internal static string ReadAnswer()
        {
            string answer;
            if (scriptWords.Count > 0)
            {
                answer = scriptWords.Dequeue();
                if (echoWords)
                {
                    Console.WriteLine(answer);
                }
            }
            else
            {
                answer = Console.ReadLine();
            }
            answer = answer?.Trim();
            if (answer == null || answer.Equals("Escape", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return answer.Equals("_Enter", StringComparison.OrdinalIgnoreCase) ? "" : answer;
        }
    }
}
