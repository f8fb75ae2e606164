using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Intel.Deployment.Bootstrapper
{
    internal static class Extensions
    {
        public static IntPtr GetWindowHandle(this Window window)
        {
            IntPtr handle = IntPtr.Zero;

            window?.CheckAndInvoke(() =>
            {
                handle = new WindowInteropHelper(window).Handle;
            });

            return handle;
        }

        /// <summary>
        /// Converts from IIFAction to Microsoft's LaunchAction type.
        /// </summary>
        /// <remarks>
        /// This method acts as an anti-corruption layer
        /// between IIF-specific code and Microsoft-specific code.
        /// </remarks>
        public static LaunchAction ToLaunchAction( this IIFAction action )
        {
            return ( LaunchAction )( ( int )action & 15 );
        }

        /// <summary>
        /// Converts from Microsoft's LaunchAction type to IIFAction.
        /// </summary>
        /// <remarks>
        /// This method acts as an anti-corruption layer
        /// between IIF-specific code and Microsoft-specific code.
        /// </remarks>
        public static IIFAction ToIIFAction( this LaunchAction launchAction )
        {
            if ( launchAction != LaunchAction.Unknown )
            {
                var actions = from x in Enum.GetValues( typeof ( IIFAction ) ).Cast<IIFAction>()
                              where launchAction == x.ToLaunchAction()
                              select x;

                if ( actions.Any() )
                {
                    return actions.First();
                }
            }

            throw new NotImplementedException( "LaunchAction not supported: " + launchAction );
        }

        /// <summary>
        /// Answers the question "Does the specified IIF action
        /// have the specified IIF action behavior?"
        /// </summary>
        /// <remarks>
        /// This method is a key aspect of the IIF action state machine design
        /// because it allows each IIF action to return the appropriate IIF action behaviors,
        /// thus creating a uniform way in which to check behaviors.
        /// </remarks>
        public static bool HasBehavior( this IIFAction action, IIFActionBehavior behavior )
        {
            return ( int ) behavior == ( ( int ) action >> 4 & ( int ) behavior );
        }

        /// <summary>
        /// Determines if the Detect phase needs to be executed
        /// when the given action is executed.
        /// </summary>
        public static bool IsDetectPhaseRequired( this IIFAction action )
        {
            return action.HasBehavior( IIFActionBehavior.Detect );
        }

        /// <summary>
        /// Determines if the Plan phase needs to be executed
        /// when the given action is executed.
        /// </summary>
        public static bool IsPlanPhaseRequired( this IIFAction action )
        {
            return action.HasBehavior( IIFActionBehavior.Plan );
        }

        /// <summary>
        /// Determines if the Apply phase needs to be executed
        /// when the given action is executed.
        /// </summary>
        public static bool IsApplyPhaseRequired( this IIFAction action )
        {
            return action.HasBehavior( IIFActionBehavior.Apply );
        }

        /// <summary>
        /// Determines if the Extract phase needs to be executed
        /// when the given action is executed.
        /// </summary>
        public static bool IsExtractPhaseRequired( this IIFAction action )
        {
            return action.HasBehavior( IIFActionBehavior.Extract );
        }

        /// <summary>
        /// Determines if UI is required when the given action is executed.
        /// </summary>
        public static bool IsUIRequired( this IIFAction action )
        {
            return action.HasBehavior( IIFActionBehavior.UIRequired );
        }

        /// <summary>
        /// Determines if interactive UI is required when the given action is executed.
        /// </summary>
        public static bool IsInteractiveUIRequired( this IIFAction action )
        {
            return action.HasBehavior( IIFActionBehavior.InteractiveUIRequired );
        }

        /// <summary>
        /// Determines if the action is exclusively a UI action.
        /// </summary>
        public static bool IsUIOnlyAction( this IIFAction action )
        {
            return action.HasBehavior( IIFActionBehavior.UIOnly );
        }

        /// <summary>
        /// Determines if an action is a sidegrade.
        /// </summary>
        public static bool IsSidegradeAction( this IIFAction action )
        {
            return action.HasBehavior( IIFActionBehavior.SidegradeAction );
        }
        
        /// <summary>
        /// Determines if completion should be confirmed.
        /// </summary>
        public static bool ConfirmCompletion( this IIFAction action )
        {
            return action.HasBehavior( IIFActionBehavior.ConfirmCompletion );
        }

        /// <summary>
        /// Determines if the Detect phase should be delayed
        /// after the given action is executed.
        /// </summary>
        public static bool IsDetectPhaseDelayed( this IIFAction action, BundleInfo bundle )
        {
            return action == IIFAction.Install &&
                bundle.IsAlreadyInstalled;
        }

        public static bool IsUninstallInTheContextOfAnUpgrade( this IIFAction action, Command command )
        {
            return action == IIFAction.Uninstall &&
                   ( command.Relation == RelationType.Upgrade || command.Relation == RelationType.Detect );
        }
    }
}
