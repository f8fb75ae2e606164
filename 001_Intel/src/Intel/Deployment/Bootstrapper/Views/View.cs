using System;
using System.Windows.Controls;
using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// Base of every wizard view: a user control whose data context is its view model.
    /// </summary>
    public class View : UserControl
    {
        #region Fields
        private string _NoInstallViewName;
        #endregion

        #region Constructors
        public View()
        {
        }

        public View(BaseViewModel viewModel)
        {
            ViewModel = viewModel;
        }
        #endregion

        #region Properties
        public BaseViewModel ViewModel
        {
            get { return DataContext as BaseViewModel; }
            set { DataContext = value; }
        }

        /// <summary>
        /// The name the /noinstall preview shows: set here, else from the class's NoInstallViewName
        /// attribute, else the class name.
        /// </summary>
        public string NoInstallViewName
        {
            get
            {
                if (_NoInstallViewName == null)
                {
                    var attribute = (NoInstallViewNameAttribute)Attribute.GetCustomAttribute(GetType(), typeof(NoInstallViewNameAttribute));
                    _NoInstallViewName = (attribute != null) ? attribute.Name : GetType().Name;
                }
                return _NoInstallViewName;
            }
            set { _NoInstallViewName = value; }
        }
        #endregion
    }
}
