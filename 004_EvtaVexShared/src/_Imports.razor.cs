/*
 * Gathers the namespaces shared by the library's Razor components in one place, next to an empty
 * class that holds no code.
 */
using System.Net.Http;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaVex.Shared;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Pages;
using EvtaVex.Shared.Services;
using EvtaVex.Shared.Components;
using Microsoft.AspNetCore.Authorization;
using System.Security.Claims;
using System.Text.Json;
namespace EvtaVex.Shared
{
    /// <summary>
    /// Empty class with no members or behaviour of its own.
    /// </summary>
    public class _Imports
    {
    }
}
