using Microsoft.AspNetCore.Authorization;

namespace EvtaVex.Shared.Pages
{
    [AllowAnonymous]
    public partial class NotFound : Microsoft.AspNetCore.Components.ComponentBase { }
}
