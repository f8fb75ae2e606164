/*
 * Shows the result page and lets the user open the bundle's log file. The log path is resolved
 * once, when the view model is built, and the ViewLogsCommand hands it to Helper.LaunchExplorer.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;

using Intel.Deployment.Bootstrapper.Models;


using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Intel.Deployment.Bootstrapper.ViewModels
{
    public class ResultViewModel : FeatureTreeViewModel
    {
        public static readonly DependencyProperty LogLocationProperty =
            DO.DependencyPropertyRegister<ResultViewModel, string>("LogLocation", string.Empty,
                o => o.OnLogLocationChanged
            );

        /// <summary>
        /// This property is registered directly with a null default and no change callback.
        /// </summary>
        public static readonly DependencyProperty ViewLogsCommandProperty =
            DependencyProperty.Register("ViewLogsCommand",
                typeof(ICommand), typeof(ResultViewModel), new PropertyMetadata(null));

        public ResultViewModel()
        {
            // The command is created even in design mode, but the log path is only resolved at
            // runtime.
            ViewLogsCommand = new RelayCommand( () => OpenLogLocation() );

            if (!IsInDesignMode)
            {
                try
                {
                    // GetFullPath makes a relative log file absolute against the current
                    // directory. If it throws, for example on a null or malformed path,
                    // LogLocation keeps its default of string.Empty.
                    LogLocation = System.IO.Path.GetFullPath( Bundle.LogFile );
                }
                catch { }
            }
        }

        public string LogLocation
        {
            get { return (string)System.Windows.Extensions.GetValueThreadSafe( this, LogLocationProperty ); }
            set { System.Windows.Extensions.SetValueThreadSafe( this, LogLocationProperty, value ); }
        }

        /// <summary>
        /// Empty hook that subclasses can override to react when the path changes.
        /// </summary>
        protected virtual void OnLogLocationChanged( string logLocation )
        {
        }

        /// <summary>
        /// Passes LogLocation as it stands, which may still be string.Empty if resolving failed.
        /// </summary>
        protected void OpenLogLocation()
        {
            Helper.LaunchExplorer( LogLocation );
        }

        public ICommand ViewLogsCommand
        {
            get { return (ICommand)System.Windows.Extensions.GetValueThreadSafe( this, ViewLogsCommandProperty ); }
            set { System.Windows.Extensions.SetValueThreadSafe( this, ViewLogsCommandProperty, value ); }
        }
    }
}
