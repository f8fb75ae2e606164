/*
 * Abstract bootstrapper application that exposes the three extraction callbacks of
 * IExtractableBootstrapperApplication as public events. Each explicit interface method wraps its
 * arguments in an event-args object and hands it to a protected virtual raiser that subclasses may
 * override. Begin and progress then return the Result left on the args, while completion only
 * carries a status.
 */
using System;

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Intel.Deployment.Bootstrapper
{
    /// <summary>
    /// Provide a bootstrapper application that supports extracting payloads.
    /// </summary>
    public abstract class ExtractableBA : BootstrapperApplication, IExtractableBootstrapperApplication
    {
        #region Fields

        public event EventHandler<ExtractBeginEventArgs> ExtractBegin;

        public event EventHandler<ExtractProgressEventArgs> ExtractProgress;

        public event EventHandler<ExtractCompleteEventArgs> ExtractComplete;

        #endregion

        #region Methods

        protected virtual void OnExtractBegin(ExtractBeginEventArgs args)
        {
            // With no subscribers the event is skipped and the args keep the Result they were
            // constructed with.
            if (null != ExtractBegin)
            {
                ExtractBegin(this, args);
            }
        }

        protected virtual void OnExtractProgress(ExtractProgressEventArgs args)
        {
            if (null != ExtractProgress)
            {
                ExtractProgress(this, args);
            }
        }

        protected virtual void OnExtractComplete(ExtractCompleteEventArgs args)
        {
            if (null != ExtractComplete)
            {
                ExtractComplete(this, args);
            }
        }

        #endregion

        #region IBootstrapperApplication Members

        Result IExtractableBootstrapperApplication.OnExtractBegin()
        {
            ExtractBeginEventArgs args = new ExtractBeginEventArgs();
            this.OnExtractBegin(args);
            // Read after the handlers run, so whatever a handler set goes back to the caller.
            return args.Result;
        }

        Result IExtractableBootstrapperApplication.OnExtractProgress(int progressPercentage)
        {
            // The percentage is passed on unchanged, without any range check here.
            ExtractProgressEventArgs args = new ExtractProgressEventArgs(progressPercentage);
            this.OnExtractProgress(args);
            return args.Result;
        }

        void IExtractableBootstrapperApplication.OnExtractComplete(int status)
        {
            this.OnExtractComplete(new ExtractCompleteEventArgs(status));
        }

        #endregion
    }
}
