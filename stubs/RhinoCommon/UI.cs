// Stand-in for the Rhino host and its RhinoCommon SDK: the status bar's progress meter, which
// writes to standard output. Written from the DogboneDaddy plug-in's calls. Not Rhino's code.
using System;

namespace Rhino.UI
{
    public static class StatusBar
    {
        static string meterLabel;
        static int meterUpper;
        static int meterPosition;

        public static void ShowProgressMeter(int lowerLimit, int upperLimit, string label, bool embedLabel, bool showPercent)
        {
            meterLabel = label;
            meterUpper = upperLimit;
            meterPosition = lowerLimit;
        }

        public static void UpdateProgressMeter(int position, bool absolute)
        {
            meterPosition = absolute ? position : meterPosition + position;
            Console.WriteLine("{0} {1}/{2}", meterLabel, meterPosition, meterUpper);
        }

        public static void HideProgressMeter() => meterLabel = null;
    }
}
