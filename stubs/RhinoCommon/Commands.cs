// Stand-in for the Rhino host and its RhinoCommon SDK: commands and plug-ins, written from the
// DogboneDaddy plug-in's calls. Not Rhino's code.
using System;

namespace Rhino.Commands
{
    public enum Result
    {
        Success,
        Cancel,
        Nothing,
        Failure
    }

    public enum RunMode
    {
        Interactive,
        Scripted
    }

    public abstract class Command
    {
        // A new command replaces one of the same name on the command line.
        protected Command()
        {
            RhinoApp.Register(this);
        }

        public abstract string EnglishName { get; }

        public virtual Guid Id => GetType().GUID;

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        internal Result Run(RhinoDoc doc, RunMode mode) => RunCommand(doc, mode);
    }
}

namespace Rhino.PlugIns
{
    public enum PlugInLoadTime
    {
        WhenNeeded
    }

    public abstract class PlugIn
    {
        PersistentSettings settings;

        public PersistentSettings Settings => settings ??= new PersistentSettings();

        public virtual PlugInLoadTime LoadTime => PlugInLoadTime.WhenNeeded;
    }
}
