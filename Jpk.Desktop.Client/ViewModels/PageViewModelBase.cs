/*
 * Base for page view models. The constructor takes the common services from the resolver, then
 * initialises this page's own progress and error indicators with the page itself. VisualState
 * carries the name of the state the page switches to. By default the navigation hooks track the
 * navigation, do nothing, and allow the page to be left.
 */
using FirstFloor.ModernUI.Windows.Navigation;
using Jpk.Desktop.Client.Contracts;
using Jpk.Desktop.Client.Models;
using Jpk.Desktop.Contracts;

namespace Jpk.Desktop.Client.ViewModels
{
    /// <summary>
    /// The services every page uses, its visual state and its progress and error overlays. Pages
    /// with no view model of their own get this class.
    /// </summary>
    public class PageViewModelBase : BindableBase, IPageViewModel, IViewModelWithErrorOverlay, IViewModelWithProgressOverlay
    {
        /// <summary>
        /// State names that derived view models pass to GoToState.
        /// </summary>
        protected const string InitializingStateName = "Initializing";
        protected const string ReadyStateName = "Ready";

        protected readonly IMessenger messenger;
        protected readonly IDialogService dialogService;
        protected readonly IProgressIndicator progressIndicator;
        protected readonly IErrorIndicator errorIndicator;
        protected readonly IDispatcher dispatcher;
        protected readonly ILogger logger;
        protected readonly ITelemetryService telemetry;
        protected readonly IConnectivityService connectivity;

        private string visualState;

        /// <summary>
        /// Bound to the page's VisualStateBehavior, which switches the page to this state.
        /// </summary>
        public string VisualState
        {
            get { return visualState; }
            // Only GoToState sets this; SetProperty raises no change when the state is the same.
            private set { SetProperty(ref visualState, value); }
        }

        /// <summary>
        /// Get-only, so bindings keep one object for the whole lifetime of the view model.
        /// </summary>
        public ErrorUIModel ErrorInfo { get; } = new ErrorUIModel();

        public ProgressUIModel ProgressInfo { get; } = new ProgressUIModel();

        public PageViewModelBase(IDependencyResolver resolver)
        {
            messenger = resolver.Resolve<IMessenger>();
            dialogService = resolver.Resolve<IDialogService>();
            progressIndicator = resolver.Resolve<IProgressIndicator>();
            errorIndicator = resolver.Resolve<IErrorIndicator>();
            dispatcher = resolver.Resolve<IDispatcher>();
            logger = resolver.Resolve<ILogger>();
            telemetry = resolver.Resolve<ITelemetryService>();
            connectivity = resolver.Resolve<IConnectivityService>();

            // Runs last, once every service field is set, and hands the indicators this view
            // model.
            progressIndicator.Initialize(this);
            errorIndicator.Initialize(this);
        }

        /// <summary>
        /// Transitions are set on the page's VisualStateBehavior.
        /// </summary>
        protected void GoToState(string stateName, bool useTransitions)
        {
            // useTransitions is not read.
            VisualState = stateName;
        }

        public virtual void OnNavigatedTo(NavigationType navigationType, string parameter)
        {
            // The navigation parameter is what gets tracked as the page name.
            telemetry.TrackNavigation(parameter);
        }

        public virtual void OnNavigatedFrom(NavigationType navigationType)
        {
        }

        public virtual bool OnNavigatingFrom(NavigationType navigationType)
        {
            // Returning true lets the page be left; an override may decide otherwise.
            return true;
        }
    }
}
