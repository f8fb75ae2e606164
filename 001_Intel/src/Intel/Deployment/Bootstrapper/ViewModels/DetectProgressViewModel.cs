/*
 * Fills one progress bar across the detect and plan phases. The bar has two steps per package: one
 * for each detected package and one for each planned package. Plan start jumps the count to the
 * package count, which is the halfway mark, and each counted package sleeps a small share of a
 * fixed half second.
 */
using System.Threading;
using System.Windows;

using Intel.Deployment.Bootstrapper.Models;

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Intel.Deployment.Bootstrapper.ViewModels
{
    public class DetectProgressViewModel : ProgressViewModel
    {
        private const int ArtificialDelayInMilliseconds = 500;

        private float ProgressCount;

        private float ProgressTotal;

        private int ArtificialDelayPerPackage;

        public DetectProgressViewModel()
        {
            if ( !IsInDesignMode )
            {
                BA.Current.DetectPackageComplete += ( s, e ) =>
                {
                    IncrementProgress( delay: true );
                };

                BA.Current.PlanPackageComplete += ( s, e ) =>
                {
                    IncrementProgress( delay: true );
                } ;
                    
                BA.Current.PlanBegin += ( s, e ) =>
                {
                    IncrementProgress(delay: false, count: Engine.PackageCount);
                };

                ProgressCount = 0.0f;
                // For example, 5 packages give a total of 10, and the 3rd step shows 3 / 10 * 100
                // = 30.
                ProgressTotal = Engine.PackageCount * 2;
                // Spreads the 500 ms over every step, so 10 steps sleep 50 ms each.
                ArtificialDelayPerPackage = (int)(ArtificialDelayInMilliseconds / ProgressTotal);
            }
        }

        /// <summary>
        /// A count of -1 means add one step; any other value sets the count outright. The sleep
        /// happens while the lock is held, so other progress updates wait behind it.
        /// </summary>
        private void IncrementProgress(bool delay, int count = -1)
        {
            lock (ProgressMutex)
            {
                if (delay)
                {
                    Thread.Sleep(ArtificialDelayPerPackage);
                }

                ProgressCount = count != -1 ? count : ProgressCount + 1;
                Progress = (ProgressCount / ProgressTotal) * 100.0f;
            }
        }

        /// <summary>
        /// Overridden with an empty body, so cancelling takes no action here.
        /// </summary>
        protected override void OnProgressCancelled()
        {
        }
    }
}
