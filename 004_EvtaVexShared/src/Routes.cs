/*
 * Builds the app's root render tree by hand rather than from markup. An authentication-state
 * cascade wraps an EntitlementGate, which wraps the Router. Matched routes render through
 * AuthorizeRouteView inside MainLayout. Unmatched URLs show the NotFound page in the same layout.
 * The methods are static and share no state; each numeric argument is a fixed sequence number for
 * its call site, which the renderer's diffing relies on.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Pages.Auth;

#nullable enable

namespace EvtaVex.Shared
{
	/// <summary>
	/// Root routing component: cascades the authentication state, wraps the router in the
	/// entitlement gate and renders routed pages inside the main layout.
	/// </summary>
	public class Routes : ComponentBase
	{
		/// <summary>
		/// Shown as the Authorizing content while the authorization check is still pending.
		/// </summary>
		private const string LoadingMarkup =
			"<div class=\"d-flex justify-content-center align-items-center\" style=\"min-height:60vh\"><div class=\"spinner-border text-primary\"></div></div>";

		/// <summary>
		/// The cascade sits outermost so that AuthorizeRouteView and every other descendant can
		/// receive the AuthenticationState.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<CascadingAuthenticationState>(0);
			builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderGate);
			builder.CloseComponent();
		}

		private static void RenderGate(RenderTreeBuilder builder)
		{
			builder.OpenComponent<EntitlementGate>(2);
			builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderRouter);
			builder.CloseComponent();
		}

		private static void RenderRouter(RenderTreeBuilder builder)
		{
			builder.OpenComponent<Router>(4);
			// The router looks for routable page components in the assembly that contains
			// MainLayout.
			builder.AddComponentParameter(5, "AppAssembly", typeof(MainLayout).Assembly);
			builder.AddAttribute(6, "Found", (RenderFragment<RouteData>)RenderFound);
			builder.AddAttribute(18, "NotFound", (RenderFragment)RenderNotFound);
			builder.CloseComponent();
		}

		/// <summary>
		/// Returns a new fragment for each matched route, with routeData captured in the closure.
		/// </summary>
		private static RenderFragment RenderFound(RouteData routeData) => builder =>
		{
			builder.OpenComponent<AuthorizeRouteView>(7);
			builder.AddComponentParameter(8, "RouteData", routeData);
			builder.AddComponentParameter(9, "DefaultLayout", typeof(MainLayout));
			builder.AddAttribute(10, "NotAuthorized", (RenderFragment<AuthenticationState>)RenderNotAuthorized);
			builder.AddAttribute(12, "Authorizing", (RenderFragment)RenderAuthorizing);
			builder.CloseComponent();

			// After each navigation, moves focus to the first h1 on the page.
			builder.OpenComponent<FocusOnNavigate>(15);
			builder.AddComponentParameter(16, "RouteData", routeData);
			builder.AddComponentParameter(17, "Selector", "h1");
			builder.CloseComponent();
		};

		/// <summary>
		/// The context is ignored, so every unauthorized request renders RedirectToLogin.
		/// </summary>
		private static RenderFragment RenderNotAuthorized(AuthenticationState context) => builder =>
		{
			builder.OpenComponent<RedirectToLogin>(11);
			builder.CloseComponent();
		};

		private static void RenderAuthorizing(RenderTreeBuilder builder)
		{
			builder.AddMarkupContent(13, LoadingMarkup);
		}

		/// <summary>
		/// There is no route data here to supply a layout, so LayoutView applies MainLayout
		/// explicitly.
		/// </summary>
		private static void RenderNotFound(RenderTreeBuilder builder)
		{
			builder.OpenComponent<LayoutView>(19);
			builder.AddComponentParameter(20, "Layout", typeof(MainLayout));
			builder.AddAttribute(21, "ChildContent", (RenderFragment)RenderNotFoundPage);
			builder.CloseComponent();
		}

		private static void RenderNotFoundPage(RenderTreeBuilder builder)
		{
			builder.OpenComponent<EvtaVex.Shared.Pages.NotFound>(22);
			builder.CloseComponent();
		}
	}
}
