/*
 * Defines activation handlers. The generic base accepts an argument object only when it is of type
 * T, casts it and hands it to typed overrides. The default handler navigates to a stored page
 * type, passing any launch argument string, but only when the navigation frame has no content yet
 * and a page type was given.
 */
using System.Threading.Tasks;

using Windows.ApplicationModel.Activation;

using QuadaRel.Services;

namespace QuadaRel.Activation
{
    internal abstract class ActivationHandler
    {
        public abstract bool CanHandle(object args);

        public abstract Task HandleAsync(object args);
    }

    internal abstract class ActivationHandler<T> : ActivationHandler
        where T : class
    {
        protected abstract Task HandleInternalAsync(T args);

        public override async Task HandleAsync(object args)
        {
            // HandleAsync does not check the type itself: a mismatched object becomes null here,
            // which is why CanHandle tests the type first.
            await HandleInternalAsync(args as T);
        }

        public override bool CanHandle(object args)
        {
            // The type test runs first, so CanHandleInternal never gets the null that a failed
            // cast would produce.
            return args is T && CanHandleInternal(args as T);
        }

        protected virtual bool CanHandleInternal(T args)
        {
            return true;
        }
    }

    internal class DefaultActivationHandler : ActivationHandler<IActivatedEventArgs>
    {
        private readonly System.Type _navElement;

        public DefaultActivationHandler(System.Type navElement)
        {
            _navElement = navElement;
        }

        protected async override Task HandleInternalAsync(IActivatedEventArgs args)
        {
            object arguments = null;
            // Only launch activations carry an argument string; any other activation kind
            // navigates with null as the parameter.
            if (args is LaunchActivatedEventArgs launchArgs)
            {
                arguments = launchArgs.Arguments;
            }

            NavigationService.Navigate(_navElement, arguments, null);
            await Task.CompletedTask;
        }

        protected override bool CanHandleInternal(IActivatedEventArgs args)
        {
            // None of the ActivationHandlers has handled the activation.
            return NavigationService.Frame.Content == null && _navElement != null;
        }
    }
}
