/*
 * Delegates for detect and plan completion, both carrying SuccessEventArgs.
 */
namespace Intel.Deployment.Bootstrapper.Models
{
  public delegate void DetectCompleteEvent(object sender, SuccessEventArgs e);

  public delegate void PlanCompleteEvent(object sender, SuccessEventArgs e);
}
