using System;
using Agilent.MassSpectrometry.CommandModel.Model;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// Base of every application command: built with its context, run by Do, recorded by
    /// GetParameters and described for the history by GetActionString.
    /// </summary>
    public abstract class AppCommandBase : IDisposable
    {
        protected AppCommandBase(AppCommandContext context)
        {
            Context = context;
        }

        public AppCommandContext Context { get; private set; }

        public abstract CommandType Type { get; }

        public virtual bool Reversible
        {
            get { return true; }
        }

        public abstract object Do();

        public abstract object[] GetParameters();

        public abstract string GetActionString();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
