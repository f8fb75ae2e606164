/*
 * Base of the view models: a dependency object that knows whether it runs inside a designer, and
 * the lock that progress updates share with the engine's callbacks.
 */
using System.ComponentModel;
using System.Windows;

namespace Intel.Deployment.Bootstrapper
{
    public class DependencyObjectBase : DependencyObject
    {
        public bool IsInDesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(this); }
        }

        protected object ProgressMutex
        {
            get { return EngineExtensions.GetProgressMutex(null); }
        }
    }
}
