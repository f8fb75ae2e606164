// Stand-in for the installer engine API: the base class of a bootstrapper application, with the
// events the application binds; the engine calls the On* methods to raise them.
namespace WixToolset.BootstrapperApplicationApi
{
    public abstract class BootstrapperApplication
    {
        public event EventHandler<StartupEventArgs> Startup;
        public event EventHandler<DetectRelatedBundleEventArgs> DetectRelatedBundle;
        public event EventHandler<DetectRelatedMsiPackageEventArgs> DetectRelatedMsiPackage;
        public event EventHandler<DetectMsiFeatureEventArgs> DetectMsiFeature;
        public event EventHandler<DetectPackageCompleteEventArgs> DetectPackageComplete;
        public event EventHandler<DetectCompleteEventArgs> DetectComplete;
        public event EventHandler<PlanBeginEventArgs> PlanBegin;
        public event EventHandler<PlanMsiFeatureEventArgs> PlanMsiFeature;
        public event EventHandler<PlanRelatedBundleEventArgs> PlanRelatedBundle;
        public event EventHandler<PlanCompleteEventArgs> PlanComplete;
        public event EventHandler<ApplyBeginEventArgs> ApplyBegin;
        public event EventHandler<CacheAcquireProgressEventArgs> CacheAcquireProgress;
        public event EventHandler<CachePayloadExtractProgressEventArgs> CachePayloadExtractProgress;
        public event EventHandler<CacheVerifyProgressEventArgs> CacheVerifyProgress;
        public event EventHandler<CacheContainerOrPayloadVerifyProgressEventArgs> CacheContainerOrPayloadVerifyProgress;
        public event EventHandler<ExecuteProgressEventArgs> ExecuteProgress;
        public event EventHandler<CacheCompleteEventArgs> CacheComplete;
        public event EventHandler<ApplyCompleteEventArgs> ApplyComplete;

        protected virtual void OnCreate(CreateEventArgs args)
        {
        }

        protected abstract void Run();

        internal void Start(IEngine engine, IBootstrapperCommand command)
        {
            OnCreate(new CreateEventArgs(engine, command));
            Run();
        }

        /// <summary>
        /// These raisers are public and not virtual in this stub, so any caller can raise an event
        /// and a subclass cannot override them. In the installer engine API they are protected
        /// virtual.
        /// </summary>
        public void OnStartup(StartupEventArgs args) => Startup?.Invoke(this, args);
        public void OnDetectRelatedBundle(DetectRelatedBundleEventArgs args) => DetectRelatedBundle?.Invoke(this, args);
        public void OnDetectRelatedMsiPackage(DetectRelatedMsiPackageEventArgs args) => DetectRelatedMsiPackage?.Invoke(this, args);
        public void OnDetectMsiFeature(DetectMsiFeatureEventArgs args) => DetectMsiFeature?.Invoke(this, args);
        public void OnDetectPackageComplete(DetectPackageCompleteEventArgs args) => DetectPackageComplete?.Invoke(this, args);
        public void OnDetectComplete(DetectCompleteEventArgs args) => DetectComplete?.Invoke(this, args);
        public void OnPlanBegin(PlanBeginEventArgs args) => PlanBegin?.Invoke(this, args);
        public void OnPlanMsiFeature(PlanMsiFeatureEventArgs args) => PlanMsiFeature?.Invoke(this, args);
        public void OnPlanRelatedBundle(PlanRelatedBundleEventArgs args) => PlanRelatedBundle?.Invoke(this, args);
        public void OnPlanComplete(PlanCompleteEventArgs args) => PlanComplete?.Invoke(this, args);
        public void OnApplyBegin(ApplyBeginEventArgs args) => ApplyBegin?.Invoke(this, args);
        public void OnCacheAcquireProgress(CacheAcquireProgressEventArgs args) => CacheAcquireProgress?.Invoke(this, args);
        public void OnCachePayloadExtractProgress(CachePayloadExtractProgressEventArgs args) => CachePayloadExtractProgress?.Invoke(this, args);
        public void OnCacheVerifyProgress(CacheVerifyProgressEventArgs args) => CacheVerifyProgress?.Invoke(this, args);
        public void OnCacheContainerOrPayloadVerifyProgress(CacheContainerOrPayloadVerifyProgressEventArgs args) => CacheContainerOrPayloadVerifyProgress?.Invoke(this, args);
        public void OnExecuteProgress(ExecuteProgressEventArgs args) => ExecuteProgress?.Invoke(this, args);
        public void OnCacheComplete(CacheCompleteEventArgs args) => CacheComplete?.Invoke(this, args);
        public void OnApplyComplete(ApplyCompleteEventArgs args) => ApplyComplete?.Invoke(this, args);
    }
}
