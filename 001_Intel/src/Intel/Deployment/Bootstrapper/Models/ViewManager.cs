using Intel.Deployment.Bootstrapper.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace Intel.Deployment.Bootstrapper.Models
{
    /// <summary>
    /// Controls the current view presented as part of the deployment process.  Uses MVVM.
    /// </summary>
    public class ViewManager : NotifyPropertyBase
    {
        /// <summary>
        /// Backing variable for the CurrentViewModel property.
        /// </summary>
        private BaseViewModel _CurrentViewModel;

        /// <summary>
        /// New ViewManager
        /// </summary>
        public ViewManager()
        {
            InteractionViewModels = new List<BaseViewModel>();
        }

        /// <summary>
        /// The CurrentViewModel that is being displayed.
        /// </summary>
        public BaseViewModel CurrentViewModel
        {
            get { return _CurrentViewModel; }
            private set
            {
                if (IsSameView(_CurrentViewModel, value) == false)
                {
                    _CurrentViewModel = value;
                    OnPropertyChanged("CurrentViewModel", _CurrentViewModel?.View);
                    OnPropertyChanged("View", _CurrentViewModel?.View);
                }
            }
        }

        /// <summary>
        /// The User Control of the CurrentViewModel property
        /// </summary>
        public System.Windows.Controls.UserControl View
        {
            get { return CurrentViewModel?.View; }
        }
        
        /// <summary>
        /// View associated with Detect package
        /// </summary>
        public BaseViewModel DetectionViewModel { get; set; }
        
        /// <summary>
        /// Views associated with the interact with the user
        /// </summary>
        public List<BaseViewModel> InteractionViewModels { get; set; }
        
        /// <summary>
        /// View associated with execution of packages
        /// </summary>
        public BaseViewModel ProgressViewModel { get; set; }
        
        /// <summary>
        /// View associated when execution comes to an end
        /// </summary>
        public BaseViewModel CompletionViewModel { get; set; }

        /// <summary>
        /// Change current view to the first view
        /// </summary>
        public void FirstView()
        {
            if (CommandSettings.Current.Display != Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Passive)
            {
                if (DetectionViewModel != null)
                {
                    CurrentViewModel = DetectionViewModel;
                }
                else if ((InteractionViewModels.Any()) && (CommandSettings.Current.Display == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full))
                {
                    CurrentViewModel = InteractionViewModels.First();
                }
                else if (ProgressViewModel != null)
                {
                    CurrentViewModel = ProgressViewModel;
                }
                else if ((CompletionViewModel != null) && (CommandSettings.Current.Display == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full))
                {
                    CurrentViewModel = CompletionViewModel;
                }
                else
                {
                    Log.WriteException("No first view could be found.");
                }
            }
        }

        /// <summary>
        /// Change current view to the previous view
        /// </summary>
        public void PreviousView()
        {
            if (CommandSettings.Current.Display == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full)
            {
                if (CurrentViewModel == null)
                {
                    Log.WriteException("No previous view could be found, current view is null.");
                }
                else if (IsSameView(CurrentViewModel, DetectionViewModel))
                {
                    Log.WriteException("No previous view could be found, current view is Detection view.");
                }
                else if (InteractionViewModels.Any(model => IsSameView(model, CurrentViewModel)))
                {
                    if (IsFirstView(CurrentViewModel, InteractionViewModels))
                    {
                        Log.WriteException("Current view is Interaction[0] view, cannot go 'Back' from this view.");
                        CurrentViewModel = DetectionViewModel;
                    }
                    else
                    {
                        int currentIndex = InteractionViewModels.FindIndex(model => IsSameView(model, CurrentViewModel));
                        Log.WriteLine("Changing view: Interaction[n] => Interaction[n - 1]");
                        CurrentViewModel = InteractionViewModels.ElementAt(currentIndex - 1);
                    }
                }
                else if (IsSameView(CurrentViewModel, ProgressViewModel))
                {
                    Log.WriteException("Current view is Progress view, cannot go 'Back' from this view.");
                }
                else if (IsSameView(CurrentViewModel, CompletionViewModel))
                {
                    Log.WriteException("Current view is Completion view, cannot go 'Back' from this view.");
                }
                else
                {
                    Log.WriteException("Current view is cannot be found, cannot go 'Back' from an unknown view.");
                }
            }
        }

        /// <summary>
        /// Change current view to the next view
        /// </summary>
        public void NextView()
        {
            if (CommandSettings.Current.Display != Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Passive)
            {
                if (CurrentViewModel == null)
                {
                    // default to first view
                    Log.WriteLine("Changing view: No view => First view");
                    FirstView();
                }
                else if (IsSameView(CurrentViewModel, DetectionViewModel))
                {
                    if (InteractionViewModels.Any())
                    {
                        Log.WriteLine("Changing view: Detection => Interaction");
                        CurrentViewModel = InteractionViewModels.First();
                    }
                    else
                    {
                        Log.WriteLine("Changing view: Detection => Progress");
                        CurrentViewModel = ProgressViewModel;
                    }
                }
                else if (InteractionViewModels.Any(model => IsSameView(model, CurrentViewModel)))
                {
                    if (IsLastView(CurrentViewModel, InteractionViewModels))
                    {
                        Log.WriteLine("Changing view: Interaction => Progress");
                        CurrentViewModel = ProgressViewModel;
                    }
                    else
                    {
                        int currentIndex = InteractionViewModels.FindIndex(model => IsSameView(model, CurrentViewModel));
                        Log.WriteLine("Changing view: Interaction[n] => Interaction[n + 1]");
                        CurrentViewModel = InteractionViewModels.ElementAt(currentIndex + 1);
                    }
                }
                else if (IsSameView(CurrentViewModel, ProgressViewModel))
                {
                    if (CompletionViewModel != null)
                    {
                        Log.WriteLine("Changing view: Progress => Completion");
                        CurrentViewModel = CompletionViewModel;
                    }
                }
            }
        }

        /// <summary>
        /// Change current view to a specific view
        /// </summary>
        /// <param name="nextViewModel">next view</param>
        public void NextView( BaseViewModel nextViewModel )
        {
        }

        /// <summary>
        /// Change current view to error view
        /// </summary>
        /// <param name="viewModel">the error viewmodel</param>
        /// <param name="errorCode">the error code we got.</param>
        public void GoToErrorView( ErrorViewModel viewModel, int errorCode )
        {
            Log.WriteLine("Changing view: Error view");
            viewModel.SetErrorCode(errorCode);
            CurrentViewModel = viewModel;
        }

        #region Helper functions
        /// <summary>
        /// Determines whether the viewModel1 and viewModel2 refer to the same item.
        /// </summary>
        /// <param name="viewModel1">first model</param>
        /// <param name="viewModel2">second model</param>
        /// <returns>true if they are the same, false otherwise</returns>
        private static bool IsSameView(BaseViewModel viewModel1, BaseViewModel viewModel2)
        {
            return (viewModel1 != null) && (viewModel2 != null) && (object.ReferenceEquals(viewModel1, viewModel2) == true);
        }

        /// <summary>
        /// Determines whether the viewModel is the first item in a list of view models
        /// </summary>
        /// <param name="viewModel">the model</param>
        /// <param name="viewModelList">list of view models</param>
        /// <returns>true if the view model is the first in the list, false otherwise</returns>
        private static bool IsFirstView(BaseViewModel viewModel, List<BaseViewModel> viewModelList)
        {
            return IsSameView(viewModel, viewModelList.First());
        }

        /// <summary>
        /// Determines whether the viewModel is the last item in a list of view models
        /// </summary>
        /// <param name="viewModel">the model</param>
        /// <param name="viewModelList">list of view models</param>
        /// <returns>true if the view model is the last in the list, false otherwise</returns>
        private static bool IsLastView(BaseViewModel viewModel, List<BaseViewModel> viewModelList)
        {
            return IsSameView(viewModel, viewModelList.Last());
        }
        #endregion
    }
}
