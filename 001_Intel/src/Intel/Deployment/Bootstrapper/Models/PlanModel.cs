/*
 * Starts an engine plan for a launch action and handles the engine's plan callbacks. Listed
 * related bundles are planned for removal, and plan completion is re-raised as PlanComplete
 * carrying the engine status.
 */
using System;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Intel.Deployment.Bootstrapper.Models
{
  public class PlanModel : BaseModel
  {
    public event PlanCompleteEvent PlanComplete;

    public bool PlanAttempted { get; set; }

    public LaunchAction PlannedAction { get; set; }

    public PlanModel()
    {
      // Handlers are attached in the constructor, so every new PlanModel adds its own
      // subscriptions to BA.Current.
      BA.Current.PlanRelatedBundle += (s, e) => { OnPlanRelatedBundle(e);};
      BA.Current.PlanComplete += (s, e) => { OnPlanComplete(e);};
    }

    public virtual void Plan(LaunchAction action)
    {
      PlanAttempted = true;
      PlannedAction = action;
      Engine.Plan(PlannedAction);
    }

    protected virtual void OnPlanRelatedBundle(PlanRelatedBundleEventArgs e)
    {
      // A bundle is switched to Absent only if its State is None and its ID is in
      // BundlesToForceRemoval, compared ignoring case.
      if (e.State == RequestState.None && DetectModel.BundlesToForceRemoval.Any(id => id.Equals(e.BundleId, StringComparison.InvariantCultureIgnoreCase)))
      {
        Log.WriteLine("Planning related bundle for uninstall. BundleId: '{0}' State: '{1}' Result: '{2}'", e.BundleId, e.State, e.Result);
        e.State = RequestState.Absent;
      }
    }

    protected virtual void OnPlanComplete(PlanCompleteEventArgs e)
    {
      if (PlanComplete != null)
      {
        PlanComplete(this, new SuccessEventArgs(e.Status));
      }
    }
  }
}
