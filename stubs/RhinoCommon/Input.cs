// Stand-in for the Rhino host and its RhinoCommon SDK: command-line prompts for options and
// objects, answered by the words and lines that RhinoApp reads. Written from the DogboneDaddy
// plug-in's calls. Not Rhino's code.
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rhino.Input
{
    /// <summary>
    /// Rhino's GetResult has many more members than these four.
    /// </summary>
    public enum GetResult
    {
        Cancel,
        Nothing,
        Option,
        Object
    }
}

namespace Rhino.Input.Custom
{
    public class OptionDouble
    {
        public OptionDouble(double initialValue, double lowerLimit, double upperLimit)
        {
            CurrentValue = initialValue;
            Lower = lowerLimit;
            Upper = upperLimit;
        }

        public double CurrentValue { get; set; }
        internal double Lower { get; }
        internal double Upper { get; }
    }

    public class CommandLineOption
    {
        readonly OptionDouble number;
        readonly string[] items;

        internal CommandLineOption(int index, string name, OptionDouble number, string[] items, int listIndex)
        {
            Index = index;
            Name = name;
            this.number = number;
            this.items = items;
            CurrentListOptionIndex = listIndex;
        }

        public int Index { get; }
        public int CurrentListOptionIndex { get; private set; }
        internal string Name { get; }

        internal string Value => number != null
            ? number.CurrentValue.ToString(CultureInfo.InvariantCulture)
            : items[CurrentListOptionIndex];

        // Sets the option from the text after `Name=`; gives why it can't, or null once set.
        internal string Set(string text)
        {
            if (number != null)
            {
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double x)
                    && x >= number.Lower && x <= number.Upper)
                {
                    number.CurrentValue = x;
                    return null;
                }
                return string.Format(CultureInfo.InvariantCulture, "{0} takes a number from {1} to {2}.",
                    Name, number.Lower, number.Upper);
            }
            int i = Array.FindIndex(items, item => item.Equals(text, StringComparison.OrdinalIgnoreCase));
            if (i < 0)
            {
                return Name + " takes one of: " + string.Join(", ", items) + ".";
            }
            CurrentListOptionIndex = i;
            return null;
        }
    }

    public class GetOption
    {
        readonly List<CommandLineOption> options = new List<CommandLineOption>();
        string prompt;
        bool acceptNothing;
        CommandLineOption chosen;

        public void SetCommandPrompt(string prompt) => this.prompt = prompt;

        public void AcceptNothing(bool enable) => acceptNothing = enable;

        public void ClearCommandOptions() => options.Clear();

        public int AddOptionDouble(string englishName, ref OptionDouble numberValue) =>
            Add(new CommandLineOption(options.Count + 1, englishName, numberValue, null, 0));

        public int AddOptionList(string englishOptionName, IEnumerable<string> listValues, int listCurrentIndex) =>
            Add(new CommandLineOption(options.Count + 1, englishOptionName, null, listValues.ToArray(), listCurrentIndex));

        public CommandLineOption Option() => chosen;

        // `Name=Value` sets an option; Enter is Nothing where accepted; Escape is Cancel.
        public GetResult Get()
        {
            while (true)
            {
                RhinoApp.WriteLine(prompt + " ( " + string.Join(" ", options.Select(o => o.Name + "=" + o.Value)) + " ):");
                string answer = RhinoApp.ReadAnswer();
                if (answer == null)
                {
                    return GetResult.Cancel;
                }
                if (answer.Length == 0 && acceptNothing)
                {
                    return GetResult.Nothing;
                }
                int eq = answer.IndexOf('=');
                CommandLineOption option = eq < 0 ? null
                    : options.Find(o => o.Name.Equals(answer.Substring(0, eq), StringComparison.OrdinalIgnoreCase));
                string why = option == null ? "Unknown option: " + answer : option.Set(answer.Substring(eq + 1));
                if (why == null)
                {
                    chosen = option;
                    return GetResult.Option;
                }
                RhinoApp.WriteLine(why);
            }
        }

        int Add(CommandLineOption option)
        {
            options.Add(option);
            return option.Index;
        }
    }

    /// <summary>
    /// Rhino's GetObject lets the user pick objects in the viewports, but this stub takes them only
    /// as numbers typed on the command line.
    /// </summary>
    public class GetObject
    {
        readonly List<ObjRef> picked = new List<ObjRef>();
        string prompt;

        public void SetCommandPrompt(string prompt) => this.prompt = prompt;

        public ObjectType GeometryFilter { get; set; }
        /// <summary>
        /// GroupSelect and SubObjectSelect are stored here but never read, so they have no effect
        /// on what can be picked, unlike in Rhino.
        /// </summary>
        public bool GroupSelect { get; set; }
        public bool SubObjectSelect { get; set; }
        public int ObjectCount => picked.Count;

        public ObjRef Object(int index) => picked[index];

        // The answer lists object numbers, each its 1-based place in the active document, as
        // `1,3`. A maximum of 0 sets no limit.
        public GetResult GetMultiple(int minimumNumber, int maximumNumber)
        {
            List<RhinoObject> objects = RhinoDoc.ActiveDoc.Objects.ToList();
            while (true)
            {
                RhinoApp.WriteLine(prompt + ":");
                string answer = RhinoApp.ReadAnswer();
                if (answer == null)
                {
                    return GetResult.Cancel;
                }
                if (answer.Length == 0)
                {
                    return GetResult.Nothing;
                }
                picked.Clear();
                string why = null;
                foreach (string word in answer.Split(','))
                {
                    if (int.TryParse(word, out int n) && n >= 1 && n <= objects.Count
                        && (objects[n - 1].ObjectType & GeometryFilter) != 0)
                    {
                        picked.Add(new ObjRef(objects[n - 1]));
                    }
                    else
                    {
                        why = "No object to pick as " + word.Trim() + ".";
                    }
                }
                if (why == null && (picked.Count < minimumNumber || (maximumNumber > 0 && picked.Count > maximumNumber)))
                {
                    why = string.Format("Pick {0} to {1} object(s).", minimumNumber,
                        maximumNumber > 0 ? maximumNumber : objects.Count);
                }
                if (why == null)
                {
                    return GetResult.Object;
                }
                RhinoApp.WriteLine(why);
            }
        }
    }
}
