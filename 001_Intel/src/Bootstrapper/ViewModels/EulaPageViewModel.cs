/*
 * Supplies the license page's texts, and a license document that
 * Conversion.BytesToFlowDocument_Rtf builds from the FILE_EULA resource on every read of License.
 */
using System.Windows.Documents;
using Bootstrapper.Models;

namespace Bootstrapper.ViewModels;

internal class EulaPageViewModel : ViewModelBase
{
    public string Title => Resources.Resources.IDS_EULA_TITLE;
    public FlowDocument License => Conversion.BytesToFlowDocument_Rtf(Resources.Resources.FILE_EULA);
    public string AcceptText => Resources.Resources.IDS_EULA_ACCEPTALL;
    public string DeclineText => Resources.Resources.IDS_EULA_DECLINE;
}
