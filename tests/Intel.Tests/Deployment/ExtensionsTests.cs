/*
 * Table tests for IIFAction's extension methods: which phases each action needs, its UI and
 * completion behaviour, conversion to and from LaunchAction, and refusal of LaunchActions with no
 * IIFAction counterpart.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace Intel.Deployment.Bootstrapper.Tests
{
    public class ExtensionsTests
    {
        /// <summary>
        /// Columns follow the parameters: detect, plan, apply, extract, interactive, sidegrade,
        /// confirm. For example, About needs only the detect phase, is interactive, and asks for no
        /// completion confirmation.
        /// </summary>
        [Theory]
        [InlineData(IIFAction.Install, true, true, true, false, false, false, true)]
        [InlineData(IIFAction.Modify, true, true, true, false, true, true, true)]
        [InlineData(IIFAction.Repair, true, true, true, false, false, true, true)]
        [InlineData(IIFAction.Uninstall, true, true, true, false, false, true, true)]
        [InlineData(IIFAction.Extract, false, false, false, true, false, false, true)]
        [InlineData(IIFAction.ExtractMup, false, false, false, true, false, false, true)]
        [InlineData(IIFAction.NoInstall, false, false, false, false, true, false, false)]
        [InlineData(IIFAction.About, true, false, false, false, true, false, false)]
        [InlineData(IIFAction.Help, false, false, false, false, true, false, false)]
        public void Actions_have_their_behaviours(IIFAction action, bool detect, bool plan, bool apply, bool extract,
            bool interactive, bool sidegrade, bool confirm)
        {
            Assert.Equal(detect, action.IsDetectPhaseRequired());
            Assert.Equal(plan, action.IsPlanPhaseRequired());
            Assert.Equal(apply, action.IsApplyPhaseRequired());
            Assert.Equal(extract, action.IsExtractPhaseRequired());
            Assert.Equal(interactive, action.IsInteractiveUIRequired());
            Assert.Equal(sidegrade, action.IsSidegradeAction());
            Assert.Equal(confirm, action.ConfirmCompletion());
            // Every row expects HasBehavior(None) to be true, whatever the action.
            Assert.True(action.HasBehavior(IIFActionBehavior.None));
        }

        /// <summary>
        /// These five pairs must convert in both directions to each other.
        /// </summary>
        [Theory]
        [InlineData(IIFAction.Install, LaunchAction.Install)]
        [InlineData(IIFAction.Modify, LaunchAction.Modify)]
        [InlineData(IIFAction.Repair, LaunchAction.Repair)]
        [InlineData(IIFAction.Uninstall, LaunchAction.Uninstall)]
        [InlineData(IIFAction.Help, LaunchAction.Help)]
        public void LaunchActions_convert_both_ways(IIFAction action, LaunchAction launchAction)
        {
            Assert.Equal(launchAction, action.ToLaunchAction());
            Assert.Equal(action, launchAction.ToIIFAction());
        }

        /// <summary>
        /// Unknown, Layout and UpdateReplace have no IIFAction counterpart, so ToIIFAction must
        /// throw NotImplementedException for them.
        /// </summary>
        [Theory]
        [InlineData(LaunchAction.Unknown)]
        [InlineData(LaunchAction.Layout)]
        [InlineData(LaunchAction.UpdateReplace)]
        public void Unsupported_LaunchActions_are_refused(LaunchAction launchAction)
        {
            Assert.Throws<NotImplementedException>(() => launchAction.ToIIFAction());
        }
    }
}
