/*
 * Backs a screen that offers Modify, Repair and Uninstall. Three boolean dependency properties,
 * each defaulting to true, say whether each choice is available, and three command properties
 * carry the choices. When the view model is built with a callback, each command passes its
 * matching IIFAction value to that callback, so the view model reports the pick without acting on
 * it. Every property is stored through GetValueThreadSafe and SetValueThreadSafe. Changes to the
 * three flags reach overridable instance hooks through static callbacks.
 */
using Intel.Deployment.Bootstrapper.Models;
using Intel.Deployment.Bootstrapper.Views;
using System;
using System.Windows;
using System.Windows.Input;

namespace Intel.Deployment.Bootstrapper.ViewModels
{
    public class SelectActionViewModel : BaseViewModel
    {
        #region DependencyPropertyCallback Delegates
        /// <summary>
        /// Static field initializers run in textual order, so these callbacks must stay above the
        /// Register calls that use them. If they were moved below, they would still be null when
        /// registration runs, and the change hooks would never fire.
        /// </summary>
        private static PropertyChangedCallback OnIsModifyEnabledChangedCallback = new PropertyChangedCallback((d, e) =>
        {
            (d as SelectActionViewModel).OnIsModifyEnabledChanged();
        });
        private static PropertyChangedCallback OnIsRepairEnabledChangedCallback = new PropertyChangedCallback((d, e) =>
        {
            (d as SelectActionViewModel).OnIsRepairEnabledChanged();
        });
        private static PropertyChangedCallback OnIsUninstallEnabledChangedCallback = new PropertyChangedCallback((d, e) =>
        {
            (d as SelectActionViewModel).OnIsUninstallEnabledChanged();
        });
        #endregion

        #region Dependency Properties
        /// <summary>
        /// Defaults to true, so every action is offered until a caller turns it off. WPF invokes
        /// the callback only when the stored value actually changes.
        /// </summary>
        public static readonly DependencyProperty IsModifyEnabledProperty =
          DependencyProperty.Register("IsModifyEnabled", typeof(bool), typeof(SelectActionViewModel),
          new PropertyMetadata(true,
            OnIsModifyEnabledChangedCallback));

        public static readonly DependencyProperty IsRepairEnabledProperty =
          DependencyProperty.Register("IsRepairEnabled", typeof(bool), typeof(SelectActionViewModel),
          new PropertyMetadata(true,
            OnIsRepairEnabledChangedCallback));

        public static readonly DependencyProperty IsUninstallEnabledProperty =
          DependencyProperty.Register("IsUninstallEnabled", typeof(bool), typeof(SelectActionViewModel),
          new PropertyMetadata(true,
            OnIsUninstallEnabledChangedCallback));

        /// <summary>
        /// The command properties are registered through DO and get no change callback here.
        /// </summary>
        public static readonly DependencyProperty ModifyCommandProperty =
            DO.DependencyPropertyRegister<SelectActionViewModel, ICommand>(
                "ModifyCommand");

        public static readonly DependencyProperty RepairCommandProperty =
            DO.DependencyPropertyRegister<SelectActionViewModel, ICommand>(
                "RepairCommand");

        public static readonly DependencyProperty UninstallCommandProperty =
            DO.DependencyPropertyRegister<SelectActionViewModel, ICommand>(
                "UninstallCommand");
        #endregion

        #region Constructors
        /// <summary>
        /// The two constructors without actionSelected never call InitializeCommands, so the
        /// command properties keep their registered default until they are set directly.
        /// </summary>
        public SelectActionViewModel() { }
        public SelectActionViewModel(Wizard wizard) : base(wizard) { }
        public SelectActionViewModel(Action<IIFAction> actionSelected)
        {
            InitializeCommands(actionSelected);
        }
        public SelectActionViewModel(Wizard wizard, Action<IIFAction> actionSelected)
            : base(wizard)
        {
            InitializeCommands(actionSelected);
        }
        #endregion

        #region Client Interface
        public bool IsModifyEnabled
        {
            get { return (bool)this.GetValueThreadSafe(IsModifyEnabledProperty); }
            set { this.SetValueThreadSafe(IsModifyEnabledProperty, value); }
        }
        public bool IsRepairEnabled
        {
            get { return (bool)this.GetValueThreadSafe(IsRepairEnabledProperty); }
            set { this.SetValueThreadSafe(IsRepairEnabledProperty, value); }
        }
        public bool IsUninstallEnabled
        {
            get { return (bool)this.GetValueThreadSafe(IsUninstallEnabledProperty); }
            set { this.SetValueThreadSafe(IsUninstallEnabledProperty, value); }
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// Empty hooks that derived classes can override to react when an action is enabled or
        /// disabled.
        /// </summary>
        protected virtual void OnIsModifyEnabledChanged()
        {
        }
        protected virtual void OnIsRepairEnabledChanged()
        {
        }
        protected virtual void OnIsUninstallEnabledChanged()
        {
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Each command captures actionSelected and forwards a fixed IIFAction. For example,
        /// executing RepairCommand calls actionSelected(IIFAction.Repair). A null callback still
        /// yields three commands, but each one throws when executed.
        /// </summary>
        protected virtual void InitializeCommands(Action<IIFAction> actionSelected)
        {
            ModifyCommand = new RelayCommand(() =>
            {
                actionSelected(IIFAction.Modify);
            });
            RepairCommand = new RelayCommand(() =>
            {
                actionSelected(IIFAction.Repair);
            });
            UninstallCommand = new RelayCommand(() =>
            {
                actionSelected(IIFAction.Uninstall);
            });
        }
        #endregion

        #region Client Interface
        public ICommand ModifyCommand
        {
            get { return this.GetValueThreadSafe(ModifyCommandProperty) as ICommand; }
            set { this.SetValueThreadSafe(ModifyCommandProperty, value); }
        }
        public ICommand RepairCommand
        {
            get { return this.GetValueThreadSafe(RepairCommandProperty) as ICommand; }
            set { this.SetValueThreadSafe(RepairCommandProperty, value); }
        }
        public ICommand UninstallCommand
        {
            get { return this.GetValueThreadSafe(UninstallCommandProperty) as ICommand; }
            set { this.SetValueThreadSafe(UninstallCommandProperty, value); }
        }
        #endregion
    }
}
