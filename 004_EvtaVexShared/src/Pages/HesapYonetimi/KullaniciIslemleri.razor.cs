/*
 * Renders the company user-management page and holds all of its state. An admin sees the user
 * list, a data-export audit log, and dialogs for adding a user, editing module permissions and
 * resetting a password. OnInitializedAsync reads the signed-in user's id from the auth state,
 * decides admin status and company, then loads the company's users, seat limits and recent export
 * entries. Event handlers set or clear the dialog fields, call the auth service, then reload the
 * user list so the next render reflects what the server holds. BuildRenderTree only reads these
 * fields, and each dialog appears while its selection field or flag is set.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Data.Auth;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;

namespace EvtaVex.Shared.Pages.HesapYonetimi;

/// <summary>
/// The attribute only requires a signed-in user; the admin check happens in OnInitializedAsync and
/// decides what BuildRenderTree shows.
/// </summary>
[Authorize]
[Route("/account/users")]
public class KullaniciIslemleri : ComponentBase
{
    /// <summary>
    /// Store options are read only to decide whether the subscription link is rendered on the
    /// single-user plan notice.
    /// </summary>
    [Inject] private StoreOptions Store { get; set; } = null!;
    [Inject] private NotificationService Notify { get; set; } = null!;
    [Inject] private BreadcrumbService BreadcrumbService { get; set; } = null!;
    /// <summary>
    /// Supplies the plan data that RecomputeSeatAsync turns into isMultiUser and canAddUser.
    /// </summary>
    [Inject] private IEntitlement Entitlement { get; set; } = null!;
    /// <summary>
    /// Used once during initialization to read the current user's 'sub' claim.
    /// </summary>
    [Inject] private AppAuthStateProvider AuthStateProvider { get; set; } = null!;
    /// <summary>
    /// Every read and write of users, passwords and permissions goes through this service; the
    /// acting admin's id is passed to the add, activate and reset calls.
    /// </summary>
    [Inject] private IAuthService AuthService { get; set; } = null!;

    /// <summary>
    /// Company users as last fetched; replaced wholesale after each add or activate toggle, and the
    /// source of the header count and adminCount.
    /// </summary>
    private List<AppUser> users = new();
    /// <summary>
    /// Id from the 'sub' claim, or empty when the claim is missing. Rows and cards for this id omit
    /// the reset and activate buttons.
    /// </summary>
    private string currentUserId = string.Empty;
    private string companyId = string.Empty;
    /// <summary>
    /// True only when the signed-in user's role is exactly CompanyAdmin; a SystemAdmin role does
    /// not set it.
    /// </summary>
    private bool isAdmin;
    /// <summary>
    /// Stays false until RecomputeSeatAsync runs, so an admin without a company id sees the
    /// single-user plan notice.
    /// </summary>
    private bool isMultiUser;
    /// <summary>
    /// Gates the header Add User button; stays false unless RecomputeSeatAsync finds a free seat.
    /// </summary>
    private bool canAddUser;
    /// <summary>
    /// Shows the add dialog; set by the header button, cleared by the close button or a successful
    /// add.
    /// </summary>
    private bool showAddUser;
    /// <summary>
    /// Form model bound to the add dialog inputs; recreated after a successful add so the fields
    /// clear.
    /// </summary>
    private AddCompanyUserRequest newUser = new();
    /// <summary>
    /// Disables the add button and switches its label while the service call is pending.
    /// </summary>
    private bool isAdding;
    /// <summary>
    /// Error shown inside the add dialog; cleared at the start of each attempt.
    /// </summary>
    private string? addError;

    // Module permissions
    private AppUser? selectedUserForPermissions;

    // Password reset
    private AppUser? selectedUserForReset;
    /// <summary>
    /// Password typed in or generated for the reset dialog; prefilled by OpenResetPassword.
    /// </summary>
    private string resetPassword = string.Empty;
    /// <summary>
    /// Non-null only after a successful reset; switches the dialog from the form to the result view
    /// that shows this value.
    /// </summary>
    private string? resetDonePassword;
    private string? resetError;
    private bool isResetting;
    /// <summary>
    /// Selected permission keys in the form Module:Permission, for example Orders:Export, for the
    /// user in the permissions dialog; rebuilt from the server each time the dialog opens.
    /// </summary>
    private HashSet<string> permissionsSet = new();

    // Export audit
    private List<ExportAuditEntry> exportLog = new();
    /// <summary>
    /// Passed as the fetch limit to the export store and also printed in the log header, so both
    /// show the same number.
    /// </summary>
    private const int exportLogLimit = 50;
    /// <summary>
    /// The seven module rows of the permissions grid; each combines with five actions into keys,
    /// giving 35 checkboxes.
    /// </summary>
    private static readonly string[] modules = ["Orders", "Products", "Customers", "Carriers", "Branches", "Reports", "Settings"];

    /// <summary>
    /// Computed from the current list on every read, so it follows reloads. Example: one active
    /// CompanyAdmin plus one deactivated CompanyAdmin gives 1, and the backup-admin warning shows.
    /// </summary>
    private int adminCount => users.Count(u => u.IsActive && (u.RoleName == "CompanyAdmin" || u.RoleName == "SystemAdmin"));

    /// <summary>
    /// Builds the whole page by hand. Sequence numbers are fixed literals per source position so
    /// the renderer can match frames between renders; loops reuse the same numbers for each item.
    /// Content branches on isAdmin, then isMultiUser, and only then shows the list, the log and any
    /// open dialogs.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Outer container; it is closed at the very end of the method, after all branches.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "container-fluid px-0");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex justify-content-between align-items-center mb-4");
        // The header bar is always emitted but holds the button only when a seat is free, which
        // can only happen for an admin with a company id.
        if (canAddUser)
        {
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "class", "btn btn-primary btn-sm");
            // An EventCallback bound to this component re-renders it after the lambda runs, which
            // is what makes the dialog appear.
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showAddUser = true; }));
            builder.AddMarkupContent(7, "<i class=\"bi bi-person-plus me-1\"></i>");
            builder.AddContent(8, Localizer.Get("Add User"));
            builder.CloseElement();
        }
        builder.CloseElement();

        // Non-admins get only this notice; no user data is rendered for them, and none is loaded
        // either.
        if (!isAdmin)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "alert alert-warning");
            builder.AddContent(11, Localizer.Get("Only administrators can access this page."));
            builder.CloseElement();
        }
        else if (!isMultiUser)
        {
            // Reached by admins whose plan is linked but not multi-user, or whose company id was
            // empty so the seat check never ran.
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "alert alert-info");
            builder.AddMarkupContent(14, "<i class=\"bi bi-info-circle me-2\"></i>");
            builder.AddContent(15, Localizer.Get("Your current plan does not support more than one user."));
            // The subscription link is left out when the store options turn purchase links off.
            if (!Store.NoPurchaseLinks)
            {
                builder.OpenElement(16, "a");
                builder.AddAttribute(17, "href", "https://www.alsanex.example/Home/AccountOrders");
                builder.AddAttribute(18, "target", "_blank");
                builder.AddAttribute(19, "rel", "noopener");
                builder.AddAttribute(20, "class", "alert-link ms-2");
                builder.AddContent(21, Localizer.Get("Manage Subscription"));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            // Warns while fewer than two active admins exist, counting both CompanyAdmin and
            // SystemAdmin roles.
            if (adminCount < 2)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "alert alert-warning d-flex align-items-start");
                builder.AddMarkupContent(24, "<i class=\"bi bi-shield-exclamation me-2 mt-1\"></i> ");
                builder.OpenElement(25, "div");
                // Casting the localized text to MarkupString renders it as raw HTML, so the strong
                // tag in the translation takes effect.
                builder.AddContent(26, (MarkupString)Localizer.Get("<strong>We recommend a backup administrator.</strong> You currently have only one administrator. If you add a second administrator and one of you forgets their password, the other can reset it here. If the only administrator forgets the password, recovery requires alsanex.com verification."));
                builder.CloseElement();
                builder.CloseElement();
            }

            // User list
            RenderFragment tableHead = head =>
            {
                // Four labelled header cells plus an empty action cell make up the five columns
                // that ColSpan is set to below.
                head.OpenElement(41, "th");
                head.AddContent(42, Localizer.Get("Full Name"));
                head.CloseElement();
                head.AddMarkupContent(43, " ");
                head.OpenElement(44, "th");
                head.AddContent(45, Localizer.Get("Email"));
                head.CloseElement();
                head.AddMarkupContent(46, " ");
                head.OpenElement(47, "th");
                head.AddContent(48, Localizer.Get("Role"));
                head.CloseElement();
                head.AddMarkupContent(49, " ");
                head.OpenElement(50, "th");
                head.AddContent(51, Localizer.Get("Status"));
                head.CloseElement();
                head.AddMarkupContent(52, " <th></th>");
            };

            // Row template for one user; the lambda captures u, so each button's handler acts on
            // that row's user.
            RenderFragment<AppUser> tableRow = u => row =>
            {
                row.OpenElement(54, "tr");
                row.OpenElement(55, "td");
                row.AddContent(56, u.FullName);
                row.CloseElement();
                row.AddMarkupContent(57, " ");
                row.OpenElement(58, "td");
                row.AddContent(59, u.Email);
                row.CloseElement();
                row.AddMarkupContent(60, " ");
                row.OpenElement(61, "td");
                row.OpenElement(62, "span");
                // Only CompanyAdmin gets the red badge; every other role, SystemAdmin included, is
                // grey. The role name itself is used as the localizer key.
                row.AddAttribute(63, "class", "badge " + (u.RoleName == "CompanyAdmin" ? "bg-danger" : "bg-secondary"));
                row.AddContent(64, Localizer.Get(u.RoleName));
                row.CloseElement();
                row.CloseElement();
                row.AddMarkupContent(65, " ");
                row.OpenElement(66, "td");
                row.OpenElement(67, "span");
                row.AddAttribute(68, "class", "badge " + (u.IsActive ? "bg-success" : "bg-secondary"));
                row.AddContent(69, u.IsActive ? Localizer.Get("Active") : Localizer.Get("Passive"));
                row.CloseElement();
                row.CloseElement();
                row.AddMarkupContent(70, " ");
                row.OpenElement(71, "td");
                row.OpenElement(72, "button");
                row.AddAttribute(73, "class", "btn btn-sm btn-outline-primary me-1");
                // Permissions is offered for every user, the signed-in admin included.
                row.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => OpenPermissions(u))));
                row.AddMarkupContent(75, "<i class=\"bi bi-shield-check\"></i> ");
                row.AddContent(76, Localizer.Get("Permissions"));
                row.CloseElement();
                // The signed-in admin cannot reset their own password or deactivate themself from
                // this list.
                if (u.UserId != currentUserId)
                {
                    row.OpenElement(77, "button");
                    row.AddAttribute(78, "class", "btn btn-sm btn-outline-secondary me-1");
                    row.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { OpenResetPassword(u); }));
                    row.AddMarkupContent(80, "<i class=\"bi bi-key\"></i> ");
                    row.AddContent(81, Localizer.Get("Reset Password"));
                    row.CloseElement();
                    row.AddMarkupContent(82, " ");
                    row.OpenElement(83, "button");
                    // Button style and label follow the current state: active users get
                    // Deactivate, inactive ones Activate.
                    row.AddAttribute(84, "class", "btn btn-sm " + (u.IsActive ? "btn-outline-warning" : "btn-outline-success"));
                    row.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => ToggleActive(u))));
                    row.AddContent(86, u.IsActive ? Localizer.Get("Deactivate") : Localizer.Get("Activate"));
                    row.CloseElement();
                }
                row.CloseElement();
                row.CloseElement();
            };

            // Card template for the same user data, passed to the list view next to the row
            // template; it builds a FlipCard whose slots are the fragments defined inside it.
            RenderFragment<AppUser> card = u => cardBuilder =>
            {
                // The badge slot shows the same Active or Passive word as the table's status
                // column.
                RenderFragment badge = b => b.AddContent(92, u.IsActive ? Localizer.Get("Active") : Localizer.Get("Passive"));

                RenderFragment front = f =>
                {
                    f.OpenElement(94, "div");
                    f.AddAttribute(95, "class", "flip-card-name");
                    f.AddContent(96, u.FullName);
                    f.CloseElement();
                    f.AddMarkupContent(97, " ");
                    f.OpenElement(98, "div");
                    f.AddAttribute(99, "class", "flip-field");
                    f.OpenElement(100, "span");
                    f.AddAttribute(101, "class", "flip-field-label");
                    f.AddContent(102, Localizer.Get("Role"));
                    f.CloseElement();
                    f.AddMarkupContent(103, " ");
                    f.OpenElement(104, "span");
                    f.AddAttribute(105, "class", "flip-field-value");
                    f.OpenElement(106, "span");
                    f.AddAttribute(107, "class", "badge " + (u.RoleName == "CompanyAdmin" ? "bg-danger" : "bg-secondary"));
                    f.AddContent(108, Localizer.Get(u.RoleName));
                    f.CloseElement();
                    f.CloseElement();
                    f.CloseElement();
                    f.AddMarkupContent(109, " ");
                    f.OpenElement(110, "div");
                    f.AddAttribute(111, "class", "flip-field");
                    f.OpenElement(112, "span");
                    f.AddAttribute(113, "class", "flip-field-label");
                    f.AddContent(114, Localizer.Get("Status"));
                    f.CloseElement();
                    f.AddMarkupContent(115, " ");
                    f.OpenElement(116, "span");
                    f.AddAttribute(117, "class", "flip-field-value");
                    f.OpenElement(118, "span");
                    f.AddAttribute(119, "class", "badge " + (u.IsActive ? "bg-success" : "bg-secondary"));
                    f.AddContent(120, u.IsActive ? Localizer.Get("Active") : Localizer.Get("Passive"));
                    f.CloseElement();
                    f.CloseElement();
                    f.CloseElement();
                };

                RenderFragment back = bk =>
                {
                    bk.OpenElement(122, "div");
                    bk.AddAttribute(123, "class", "flip-field");
                    bk.OpenElement(124, "span");
                    bk.AddAttribute(125, "class", "flip-field-label");
                    bk.AddContent(126, Localizer.Get("Email"));
                    bk.CloseElement();
                    bk.AddMarkupContent(127, " ");
                    bk.OpenElement(128, "span");
                    bk.AddAttribute(129, "class", "flip-field-value");
                    bk.AddContent(130, u.Email);
                    bk.CloseElement();
                    bk.CloseElement();
                };

                RenderFragment actions = a =>
                {
                    a.OpenElement(132, "button");
                    a.AddAttribute(133, "class", "btn btn-sm btn-outline-primary");
                    a.AddAttribute(134, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => OpenPermissions(u))));
                    a.AddMarkupContent(135, "<i class=\"bi bi-shield-check\"></i> ");
                    a.AddContent(136, Localizer.Get("Permissions"));
                    a.CloseElement();
                    // Same rule as the table row: no reset or activate buttons on the admin's own
                    // card.
                    if (u.UserId != currentUserId)
                    {
                        a.OpenElement(137, "button");
                        a.AddAttribute(138, "class", "btn btn-sm btn-outline-secondary");
                        a.AddAttribute(139, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { OpenResetPassword(u); }));
                        a.AddMarkupContent(140, "<i class=\"bi bi-key\"></i> ");
                        a.AddContent(141, Localizer.Get("Reset Password"));
                        a.CloseElement();
                        a.AddMarkupContent(142, " ");
                        a.OpenElement(143, "button");
                        a.AddAttribute(144, "class", "btn btn-sm " + (u.IsActive ? "btn-outline-warning" : "btn-outline-success"));
                        a.AddAttribute(145, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => ToggleActive(u))));
                        a.AddContent(146, u.IsActive ? Localizer.Get("Deactivate") : Localizer.Get("Activate"));
                        a.CloseElement();
                    }
                };

                // The nested fragments are numbered in the gaps between the attributes that carry
                // them, so each number in the method belongs to one source position.
                cardBuilder.OpenComponent<FlipCard>(88);
                cardBuilder.AddComponentParameter(89, "Title", u.Email);
                cardBuilder.AddComponentParameter(90, "Accent", "#7D88B8");
                cardBuilder.AddAttribute(91, "Badge", badge);
                cardBuilder.AddAttribute(93, "Front", front);
                cardBuilder.AddAttribute(121, "Back", back);
                cardBuilder.AddAttribute(131, "Actions", actions);
                cardBuilder.CloseComponent();
            };

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "card shadow-sm mb-4");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "card-header fw-semibold");
            // The header count is the full list size, inactive users included.
            builder.AddContent(31, string.Format(Localizer.Get("Users ({0})"), users.Count));
            builder.CloseElement();
            builder.AddMarkupContent(32, " ");
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "card-body");
            builder.OpenComponent<RecordListView<AppUser>>(35);
            // The cast only changes the static type; after a change, reassigning users hands the
            // list view the new list on the next render.
            builder.AddComponentParameter(36, "Items", (IReadOnlyList<AppUser>)users);
            builder.AddComponentParameter(37, "ColSpan", 5);
            // Pagination is turned off, so all company users appear together.
            builder.AddComponentParameter(38, "ShowPagination", false);
            builder.AddComponentParameter(39, "SkeletonHeight", "240px");
            builder.AddAttribute(40, "TableHead", tableHead);
            builder.AddAttribute(53, "TableRow", tableRow);
            builder.AddAttribute(87, "Card", card);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Export log
            builder.OpenElement(147, "div");
            // The export log card is shown to every admin beneath the user list.
            builder.AddAttribute(148, "class", "card shadow-sm mb-4");
            builder.OpenElement(149, "div");
            builder.AddAttribute(150, "class", "card-header fw-semibold d-flex justify-content-between align-items-center");
            builder.OpenElement(151, "span");
            builder.AddMarkupContent(152, "<i class=\"bi bi-box-arrow-up-right me-2\"></i>");
            builder.AddContent(153, Localizer.Get("Data Export Log"));
            builder.CloseElement();
            builder.AddMarkupContent(154, " ");
            builder.OpenElement(155, "small");
            builder.AddAttribute(156, "class", "text-muted fw-normal");
            // The record limit in the header text is exportLogLimit; the day figure is a literal
            // in the text, and nothing here applies it.
            builder.AddContent(157, string.Format(Localizer.Get("Last {0} records; kept for {1} days."), exportLogLimit, 90));
            builder.CloseElement();
            builder.CloseElement();
            // An empty log shows a placeholder instead of the list group.
            if (exportLog.Count == 0)
            {
                builder.OpenElement(158, "div");
                builder.AddAttribute(159, "class", "card-body text-center text-muted py-4");
                builder.AddMarkupContent(160, "<i class=\"bi bi-inbox fs-1 d-block mb-2\"></i>");
                builder.AddContent(161, Localizer.Get("No export records yet."));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(162, "div");
                builder.AddAttribute(163, "class", "list-group list-group-flush");
                foreach (var entry in exportLog)
                {
                    builder.OpenElement(164, "div");
                    builder.AddAttribute(165, "class", "list-group-item d-flex justify-content-between align-items-center flex-wrap gap-2");
                    builder.OpenElement(166, "div");
                    builder.AddAttribute(167, "class", "me-2");
                    builder.OpenElement(168, "div");
                    builder.AddAttribute(169, "class", "fw-semibold small");
                    builder.AddContent(170, entry.UserEmail);
                    builder.CloseElement();
                    builder.AddMarkupContent(171, " ");
                    builder.OpenElement(172, "small");
                    builder.AddAttribute(173, "class", "text-muted");
                    // CreatedAt is converted to local time and printed day first with a 24-hour
                    // clock.
                    builder.AddContent(174, entry.CreatedAt.ToLocalTime().ToString("dd.MM.yyyy HH:mm"));
                    builder.AddMarkupContent(175, " · ");
                    builder.AddContent(176, Localizer.Get(entry.Scope));
                    // Row counts of zero or less are left out rather than shown as 0 rows.
                    if (entry.RowCount > 0)
                    {
                        builder.OpenElement(177, "span");
                        builder.AddMarkupContent(178, " · ");
                        builder.AddContent(179, entry.RowCount);
                        builder.AddContent(180, " ");
                        builder.AddContent(181, Localizer.Get("rows"));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(182, " ");
                    builder.OpenElement(183, "span");
                    // Only the exact outcome 'allowed' gets the neutral Allowed badge; any other
                    // value, null included, is shown as Denied in red.
                    builder.AddAttribute(184, "class", "badge " + (entry.Outcome == "allowed" ? "bg-secondary" : "bg-danger"));
                    builder.AddContent(185, Localizer.Get(entry.Outcome == "allowed" ? "Allowed" : "Denied"));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            // Add user dialog
            if (showAddUser)
            {
                // Add dialog drawn as a card over a custom backdrop; it closes through the X
                // button or after a successful add.
                builder.OpenElement(186, "div");
                builder.AddAttribute(187, "class", "modal-backdrop-custom");
                builder.OpenElement(188, "div");
                builder.AddAttribute(189, "class", "card shadow-lg");
                builder.AddAttribute(190, "style", "max-width:480px; margin:auto; margin-top:5vh;");
                builder.OpenElement(191, "div");
                builder.AddAttribute(192, "class", "card-header fw-semibold d-flex justify-content-between");
                builder.OpenElement(193, "span");
                builder.AddContent(194, Localizer.Get("Add New User"));
                builder.CloseElement();
                builder.AddMarkupContent(195, " ");
                builder.OpenElement(196, "button");
                builder.AddAttribute(197, "class", "btn-close");
                builder.AddAttribute(198, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showAddUser = false; }));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(199, " ");
                builder.OpenElement(200, "div");
                builder.AddAttribute(201, "class", "card-body");

                builder.OpenElement(202, "div");
                builder.AddAttribute(203, "class", "mb-3");
                builder.OpenElement(204, "label");
                builder.AddAttribute(205, "class", "form-label");
                builder.AddContent(206, Localizer.Get("First Name"));
                builder.CloseElement();
                builder.AddMarkupContent(207, " ");
                builder.OpenElement(208, "input");
                builder.AddAttribute(209, "class", "form-control");
                builder.AddAttribute(210, "value", BindConverter.FormatValue(newUser.FirstName));
                // CreateBinder writes the input back to the model on the change event, which fires
                // when the field loses focus rather than on each keystroke;
                // SetUpdatesAttributeName tells the renderer this element updates its value
                // itself.
                builder.AddAttribute(211, "onchange", EventCallback.Factory.CreateBinder(this, value => newUser.FirstName = value, newUser.FirstName));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(212, " ");

                builder.OpenElement(213, "div");
                builder.AddAttribute(214, "class", "mb-3");
                builder.OpenElement(215, "label");
                builder.AddAttribute(216, "class", "form-label");
                builder.AddContent(217, Localizer.Get("Last Name"));
                builder.CloseElement();
                builder.AddMarkupContent(218, " ");
                builder.OpenElement(219, "input");
                builder.AddAttribute(220, "class", "form-control");
                builder.AddAttribute(221, "value", BindConverter.FormatValue(newUser.LastName));
                builder.AddAttribute(222, "onchange", EventCallback.Factory.CreateBinder(this, value => newUser.LastName = value, newUser.LastName));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(223, " ");

                builder.OpenElement(224, "div");
                builder.AddAttribute(225, "class", "mb-3");
                builder.OpenElement(226, "label");
                builder.AddAttribute(227, "class", "form-label");
                builder.AddContent(228, Localizer.Get("Email"));
                builder.CloseElement();
                builder.AddMarkupContent(229, " ");
                builder.OpenElement(230, "input");
                builder.AddAttribute(231, "type", "email");
                builder.AddAttribute(232, "class", "form-control");
                builder.AddAttribute(233, "value", BindConverter.FormatValue(newUser.Email));
                builder.AddAttribute(234, "onchange", EventCallback.Factory.CreateBinder(this, value => newUser.Email = value, newUser.Email));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(235, " ");

                builder.OpenElement(236, "div");
                builder.AddAttribute(237, "class", "mb-3");
                builder.OpenElement(238, "label");
                builder.AddAttribute(239, "class", "form-label");
                builder.AddContent(240, Localizer.Get("Password"));
                builder.CloseElement();
                builder.AddMarkupContent(241, " ");
                builder.OpenElement(242, "input");
                builder.AddAttribute(243, "type", "password");
                builder.AddAttribute(244, "class", "form-control");
                builder.AddAttribute(245, "value", BindConverter.FormatValue(newUser.Password));
                builder.AddAttribute(246, "onchange", EventCallback.Factory.CreateBinder(this, value => newUser.Password = value, newUser.Password));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(247, " ");

                builder.OpenElement(248, "div");
                builder.AddAttribute(249, "class", "mb-3");
                builder.OpenElement(250, "label");
                builder.AddAttribute(251, "class", "form-label");
                builder.AddContent(252, Localizer.Get("Role"));
                builder.CloseElement();
                builder.AddMarkupContent(253, " ");
                builder.OpenElement(254, "select");
                builder.AddAttribute(255, "class", "form-select");
                // The select binds the role string; the form offers only CompanyUser and
                // CompanyAdmin, and the model's current RoleName decides which option is
                // preselected.
                builder.AddAttribute(256, "value", BindConverter.FormatValue(newUser.RoleName));
                builder.AddAttribute(257, "onchange", EventCallback.Factory.CreateBinder(this, value => newUser.RoleName = value, newUser.RoleName));
                builder.SetUpdatesAttributeName("value");
                builder.OpenElement(258, "option");
                builder.AddAttribute(259, "value", "CompanyUser");
                builder.AddContent(260, Localizer.Get("CompanyUser"));
                builder.CloseElement();
                builder.AddMarkupContent(261, " ");
                builder.OpenElement(262, "option");
                builder.AddAttribute(263, "value", "CompanyAdmin");
                builder.AddContent(264, Localizer.Get("CompanyAdmin"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // After a failed add, the service's error or a fallback text appears above the
                // submit button.
                if (!string.IsNullOrEmpty(addError))
                {
                    builder.OpenElement(265, "div");
                    builder.AddAttribute(266, "class", "alert alert-danger py-2");
                    builder.AddContent(267, addError);
                    builder.CloseElement();
                }
                builder.OpenElement(268, "button");
                builder.AddAttribute(269, "class", "btn btn-primary w-100");
                // The callback awaits AddUserAsync; Blazor re-renders when the handler first
                // yields, so the disabled state and the Adding label show during the call.
                builder.AddAttribute(270, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddUserAsync));
                builder.AddAttribute(271, "disabled", isAdding);
                builder.AddContent(272, isAdding ? Localizer.Get("Adding...") : Localizer.Get("Add User"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Permissions dialog
            if (selectedUserForPermissions != null)
            {
                // The permissions dialog is open whenever a user is selected; ClosePermissions or
                // a save clears the selection.
                builder.OpenElement(273, "div");
                builder.AddAttribute(274, "class", "modal-backdrop-custom");
                builder.OpenElement(275, "div");
                builder.AddAttribute(276, "class", "card shadow-lg");
                builder.AddAttribute(277, "style", "max-width:520px; margin:auto; margin-top:5vh;");
                builder.OpenElement(278, "div");
                builder.AddAttribute(279, "class", "card-header fw-semibold d-flex justify-content-between");
                builder.OpenElement(280, "span");
                builder.AddContent(281, string.Format(Localizer.Get("{0} – Access Permissions"), selectedUserForPermissions.FullName));
                builder.CloseElement();
                builder.AddMarkupContent(282, " ");
                builder.OpenElement(283, "button");
                builder.AddAttribute(284, "class", "btn-close");
                builder.AddAttribute(285, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePermissions));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(286, " ");
                builder.OpenElement(287, "div");
                builder.AddAttribute(288, "class", "card-body");
                builder.OpenElement(289, "div");
                builder.AddAttribute(290, "class", "alert alert-info py-2 small");
                builder.AddMarkupContent(291, "<i class=\"bi bi-info-circle me-1\"></i> ");
                builder.AddContent(292, Localizer.Get("Only the export permission is enforced today; the other boxes are reserved for upcoming releases."));
                builder.CloseElement();
                // Builds a 7 by 5 grid from the static module list and a fixed list of actions.
                foreach (var module in modules)
                {
                    builder.OpenElement(293, "div");
                    builder.AddAttribute(294, "class", "mb-3");
                    builder.OpenElement(295, "p");
                    builder.AddAttribute(296, "class", "fw-semibold mb-1");
                    builder.AddContent(297, Localizer.Get(module));
                    builder.CloseElement();
                    foreach (var permission in new[] { "View", "Create", "Edit", "Delete", "Export" })
                    {
                        // The Module:Permission key format is shared with OpenPermissions and
                        // SavePermissionsAsync, which split it on the colon; none of the module or
                        // action names contain a colon.
                        var key = module + ":" + permission;
                        builder.OpenElement(298, "div");
                        builder.AddAttribute(299, "class", "form-check form-check-inline");
                        builder.OpenElement(300, "input");
                        builder.AddAttribute(301, "class", "form-check-input");
                        builder.AddAttribute(302, "type", "checkbox");
                        // The key doubles as the element id, so the label's for attribute toggles
                        // this checkbox.
                        builder.AddAttribute(303, "id", key);
                        // The checked state is read from permissionsSet on every render, so a
                        // toggle shows once TogglePerm has updated the set.
                        builder.AddAttribute(304, "checked", permissionsSet.Contains(key));
                        // A checkbox change event carries a bool in Value, which is cast directly
                        // and forwarded with the captured key.
                        builder.AddAttribute(305, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => TogglePerm(key, (bool)e.Value!)));
                        builder.CloseElement();
                        builder.AddMarkupContent(306, " ");
                        builder.OpenElement(307, "label");
                        builder.AddAttribute(308, "class", "form-check-label");
                        builder.AddAttribute(309, "for", key);
                        builder.AddContent(310, Localizer.Get(permission));
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.OpenElement(311, "button");
                builder.AddAttribute(312, "class", "btn btn-primary w-100 mt-2");
                // Saving sends the full current set rather than individual changes.
                builder.AddAttribute(313, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SavePermissionsAsync));
                builder.AddContent(314, Localizer.Get("Save Permissions"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Password reset dialog
            if (selectedUserForReset != null)
            {
                // The reset dialog shows the form while resetDonePassword is null and the one-time
                // result view afterwards.
                builder.OpenElement(315, "div");
                builder.AddAttribute(316, "class", "modal-backdrop-custom");
                builder.OpenElement(317, "div");
                builder.AddAttribute(318, "class", "card shadow-lg");
                builder.AddAttribute(319, "style", "max-width:460px; margin:auto; margin-top:8vh;");
                builder.OpenElement(320, "div");
                builder.AddAttribute(321, "class", "card-header fw-semibold d-flex justify-content-between");
                builder.OpenElement(322, "span");
                builder.AddContent(323, string.Format(Localizer.Get("{0} – Reset Password"), selectedUserForReset.FullName));
                builder.CloseElement();
                builder.AddMarkupContent(324, " ");
                builder.OpenElement(325, "button");
                builder.AddAttribute(326, "class", "btn-close");
                builder.AddAttribute(327, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseResetPassword));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(328, " ");
                builder.OpenElement(329, "div");
                builder.AddAttribute(330, "class", "card-body");
                if (resetDonePassword == null)
                {
                    builder.OpenElement(331, "p");
                    builder.AddAttribute(332, "class", "text-muted small");
                    builder.AddContent(333, Localizer.Get("Set a new password or generate one automatically. After resetting, pass the password on to the user; the user can change it from their profile at any time."));
                    builder.CloseElement();
                    builder.AddMarkupContent(334, " ");
                    builder.OpenElement(335, "div");
                    builder.AddAttribute(336, "class", "mb-3");
                    builder.OpenElement(337, "label");
                    builder.AddAttribute(338, "class", "form-label");
                    builder.AddContent(339, Localizer.Get("New Password"));
                    builder.CloseElement();
                    builder.AddMarkupContent(340, " ");
                    builder.OpenElement(341, "div");
                    builder.AddAttribute(342, "class", "input-group");
                    builder.OpenElement(343, "input");
                    // A plain text field, so the admin can read the generated or typed password
                    // before passing it on.
                    builder.AddAttribute(344, "type", "text");
                    builder.AddAttribute(345, "class", "form-control font-monospace");
                    builder.AddAttribute(346, "value", BindConverter.FormatValue(resetPassword));
                    builder.AddAttribute(347, "onchange", EventCallback.Factory.CreateBinder(this, value => resetPassword = value, resetPassword));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.AddMarkupContent(348, " ");
                    builder.OpenElement(349, "button");
                    builder.AddAttribute(350, "class", "btn btn-outline-secondary");
                    builder.AddAttribute(351, "type", "button");
                    // Generate replaces the field with a fresh GenerateStrongPassword result.
                    builder.AddAttribute(352, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GeneratePassword));
                    builder.AddMarkupContent(353, "<i class=\"bi bi-shuffle\"></i> ");
                    builder.AddContent(354, Localizer.Get("Generate"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(355, " ");
                    builder.OpenElement(356, "div");
                    builder.AddAttribute(357, "class", "form-text");
                    builder.AddContent(358, Localizer.Get("At least 8 characters, one uppercase letter, one digit and one special character."));
                    builder.CloseElement();
                    builder.CloseElement();
                    if (!string.IsNullOrEmpty(resetError))
                    {
                        builder.OpenElement(359, "div");
                        builder.AddAttribute(360, "class", "alert alert-danger py-2");
                        builder.AddContent(361, resetError);
                        builder.CloseElement();
                    }
                    // ResetPasswordAsync uses the field's current value; the button is disabled
                    // while the call is pending.
                    builder.OpenElement(362, "button");
                    builder.AddAttribute(363, "class", "btn btn-primary w-100");
                    builder.AddAttribute(364, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetPasswordAsync));
                    builder.AddAttribute(365, "disabled", isResetting);
                    builder.AddContent(366, isResetting ? Localizer.Get("Resetting...") : Localizer.Get("Reset Password"));
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(367, "div");
                    builder.AddAttribute(368, "class", "alert alert-success py-2");
                    builder.AddMarkupContent(369, "<i class=\"bi bi-check-circle me-1\"></i>");
                    builder.AddContent(370, Localizer.Get("Password reset."));
                    builder.CloseElement();
                    builder.AddMarkupContent(371, " ");
                    builder.OpenElement(372, "label");
                    builder.AddAttribute(373, "class", "form-label");
                    builder.AddContent(374, Localizer.Get("New password (pass it on to the user)"));
                    builder.CloseElement();
                    builder.AddMarkupContent(375, " ");
                    builder.OpenElement(376, "div");
                    builder.AddAttribute(377, "class", "input-group mb-2");
                    builder.OpenElement(378, "input");
                    builder.AddAttribute(379, "type", "text");
                    builder.AddAttribute(380, "class", "form-control font-monospace");
                    // Shows the value that was sent, which is copied into resetDonePassword only
                    // after the service reported success.
                    builder.AddAttribute(381, "value", resetDonePassword);
                    // Adding the attribute without a value makes the input read-only.
                    builder.AddAttribute(382, "readonly");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(383, " ");
                    builder.OpenElement(384, "p");
                    builder.AddAttribute(385, "class", "text-muted small mb-3");
                    builder.AddContent(386, Localizer.Get("This password is shown only once. The user will use it at their next sign-in and can then change it from their profile."));
                    builder.CloseElement();
                    builder.AddMarkupContent(387, " ");
                    // Close clears the selection and every reset field through CloseResetPassword.
                    builder.OpenElement(388, "button");
                    builder.AddAttribute(389, "class", "btn btn-outline-secondary w-100");
                    builder.AddAttribute(390, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseResetPassword));
                    builder.AddContent(391, Localizer.Get("Close"));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Runs once before the first full render: it sets breadcrumbs, resolves the current user, and
    /// loads data only for an admin. The order matters: currentUserId feeds the user lookup, which
    /// yields isAdmin and companyId, and those two gate the user and log loads.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Breadcrumbs are set before any await, so they appear while the data is still loading.
        BreadcrumbService.Set(
            new BreadcrumbService.BreadcrumbItem(Localizer.Get("Dashboard"), "/"),
            new BreadcrumbService.BreadcrumbItem(Localizer.Get("Account"), "/account/profile"),
            new BreadcrumbService.BreadcrumbItem(Localizer.Get("User Management"), "/account/users"));

        var authState = await AuthStateProvider.GetAuthenticationStateAsync();
        // A missing 'sub' claim leaves the id empty, and that empty id is still passed to the
        // lookup.
        currentUserId = authState.User.FindFirst("sub")?.Value ?? string.Empty;
        var user = await AuthService.GetUserByIdAsync(currentUserId);
        // A null user leaves isAdmin false; only the CompanyAdmin role counts here.
        isAdmin = user?.RoleName == "CompanyAdmin";
        companyId = user?.CompanyId ?? string.Empty;
        // Users and seats load only when a company id exists; without one, users stays empty and
        // the plan notice shows.
        if (isAdmin && !string.IsNullOrEmpty(companyId))
        {
            users = await AuthService.GetCompanyUsersAsync(companyId);
            // The seat computation must follow the user load, because canAddUser compares the user
            // count with the plan limit.
            await RecomputeSeatAsync();
        }

        if (isAdmin)
        {
            // The export log is requested for any admin, using the current tenant and the company
            // id, which may be empty at this point.
            exportLog = await ExportAuditStore.GetRecentAsync(DataLite.CurrentTenant, companyId, exportLogLimit);
        }
    }

    /// <summary>
    /// Derives both seat flags from the entitlement; a plan that is not linked counts as multi-user
    /// with no limit. Example: linked, multi-user, limit 5 gives canAddUser true with 4 users and
    /// false with 5; with IsMultiUser false both flags are false.
    /// </summary>
    private async Task RecomputeSeatAsync()
    {
        var ent = await Entitlement.GetAsync();
        isMultiUser = !ent.IsLinked || ent.IsMultiUser;
        // users.Count includes every listed user, inactive ones as well, when it is compared with
        // UserLimit.
        canAddUser = isMultiUser && (!ent.IsLinked || users.Count < ent.UserLimit);
    }

    /// <summary>
    /// Submits the add form for the admin's company. On success it resets the form, closes the
    /// dialog and reloads users and seats.
    /// </summary>
    private async Task AddUserAsync()
    {
        addError = null;
        isAdding = true;
        // The company is set to the admin's own before each submit, whatever the model held.
        newUser.CompanyId = companyId;
        var result = await AuthService.AddCompanyUserAsync(newUser, currentUserId);
        // Cleared before the result is checked, so the button re-enables on both outcomes.
        isAdding = false;
        if (result.Success)
        {
            showAddUser = false;
            // A fresh model empties the inputs but keeps the company id set.
            newUser = new AddCompanyUserRequest { CompanyId = companyId };
            users = await AuthService.GetCompanyUsersAsync(companyId);
            // Recomputing after the reload can hide the Add User button once the new user takes
            // the last seat.
            await RecomputeSeatAsync();
            Notify.ShowSuccess(Localizer.Get("User added."));
        }
        else
        {
            // The dialog stays open with the typed values so the admin can correct them and retry.
            addError = result.Error ?? Localizer.Get("User could not be added.");
        }
    }

    /// <summary>
    /// Sends the inverted active flag for this user with the admin's id, then reloads the list so
    /// the badge, the button label and adminCount follow the stored state. Seats are not recomputed
    /// here.
    /// </summary>
    private async Task ToggleActive(AppUser u)
    {
        await AuthService.SetUserActiveAsync(u.UserId, !u.IsActive, currentUserId);
        users = await AuthService.GetCompanyUsersAsync(companyId);
    }

    /// <summary>
    /// Opens the reset dialog for u with a generated password already in the field and any earlier
    /// result or error cleared.
    /// </summary>
    private void OpenResetPassword(AppUser u)
    {
        selectedUserForReset = u;
        resetPassword = GenerateStrongPassword();
        resetDonePassword = null;
        resetError = null;
    }

    /// <summary>
    /// Clearing the selection hides the dialog; the other reset fields return to their empty state.
    /// </summary>
    private void CloseResetPassword()
    {
        selectedUserForReset = null;
        resetPassword = string.Empty;
        resetDonePassword = null;
        resetError = null;
    }

    /// <summary>
    /// Bound to the Generate button; overwrites whatever the admin typed.
    /// </summary>
    private void GeneratePassword() => resetPassword = GenerateStrongPassword();

    /// <summary>
    /// Sends the field's password for the selected user together with the admin's id; the service
    /// returns a success flag and an optional error.
    /// </summary>
    private async Task ResetPasswordAsync()
    {
        // Returns without a call when no user is selected, for example if the dialog was closed
        // before the click was handled.
        if (selectedUserForReset == null) return;
        resetError = null;
        isResetting = true;
        var (success, error) = await AuthService.AdminResetPasswordAsync(selectedUserForReset.UserId, resetPassword, currentUserId);
        isResetting = false;
        if (success)
        {
            // Copying the sent password into resetDonePassword switches the dialog to the one-time
            // result view.
            resetDonePassword = resetPassword;
            Notify.ShowSuccess(Localizer.Get("Password reset."));
        }
        else
        {
            // On failure the form stays visible with the service's error or a fallback message.
            resetError = error ?? Localizer.Get("The password could not be reset.");
        }
    }

    // Readable, compliant-on-first-try (uppercase, digit, special; length >= 8); mixed and shuffled
    private static string GenerateStrongPassword()
    {
        // The sets leave out lookalikes such as I, O, l, o, 0 and 1; together all holds 24 + 24 +
        // 8 + 7 = 63 characters.
        const string upper = "ABCDEFGHJKLMNPQRSTUVWXYZ";
        const string lower = "abcdefghijkmnpqrstuvwxyz";
        const string digit = "23456789";
        const string special = "!@#$%*?";
        const string all = upper + lower + digit + special;

        // One random byte per position from the cryptographic generator. Positions 0 to 3 take one
        // uppercase, lowercase, digit and special character in turn, so each class appears in
        // every 14-character result.
        var bytes = System.Security.Cryptography.RandomNumberGenerator.GetBytes(14);
        var chars = new char[14];
        // Example: a first byte of 200 gives 200 % 24 = 8, which picks upper[8], 'J'.
        chars[0] = upper[bytes[0] % upper.Length];
        chars[1] = lower[bytes[1] % lower.Length];
        chars[2] = digit[bytes[2] % digit.Length];
        chars[3] = special[bytes[3] % special.Length];
        // The remaining ten positions draw from the combined set.
        for (var i = 4; i < chars.Length; i++)
        {
            chars[i] = all[bytes[i] % all.Length];
        }

        // Fisher-Yates shuffle: the guaranteed characters above are not always at the front
        var swap = System.Security.Cryptography.RandomNumberGenerator.GetBytes(chars.Length);
        // Walks from the last index down and swaps each position with a random index j in 0..i,
        // taken from a second byte array. Example: i = 13 with byte 200 gives j = 200 % 14 = 4.
        for (var i = chars.Length - 1; i > 0; i--)
        {
            var j = swap[i] % (i + 1);
            (chars[i], chars[j]) = (chars[j], chars[i]);
        }
        return new string(chars);
    }

    /// <summary>
    /// Opens the permissions dialog for u and replaces permissionsSet with the user's stored
    /// permissions as Module:Permission keys. Stored entries outside the grid stay in the set and
    /// are sent back unchanged on save.
    /// </summary>
    private async Task OpenPermissions(AppUser u)
    {
        selectedUserForPermissions = u;
        var existing = await AuthService.GetUserPermissionsAsync(u.UserId);
        permissionsSet = existing.Select(p => $"{p.Module}:{p.Permission}").ToHashSet();
    }

    /// <summary>
    /// Only the selection is cleared; permissionsSet keeps its contents until the next open
    /// replaces it.
    /// </summary>
    private void ClosePermissions()
    {
        selectedUserForPermissions = null;
    }

    /// <summary>
    /// Adds the key when checked and removes it when cleared; the HashSet makes repeated adds or
    /// removes of the same key harmless.
    /// </summary>
    private void TogglePerm(string key, bool value)
    {
        if (value) permissionsSet.Add(key); else permissionsSet.Remove(key);
    }

    /// <summary>
    /// Turns every key back into a UserPermission for the selected user and sends the whole list,
    /// then closes the dialog and reports success.
    /// </summary>
    private async Task SavePermissionsAsync()
    {
        if (selectedUserForPermissions == null) return;
        // Splitting on ':' gives the module, then the action; for example, 'Orders:Export' becomes
        // Module Orders and Permission Export.
        var list = permissionsSet.Select(k => { var p = k.Split(':'); return new UserPermission { UserId = selectedUserForPermissions.UserId, Module = p[0], Permission = p[1] }; }).ToList();
        await AuthService.SetUserPermissionsAsync(selectedUserForPermissions.UserId, list);
        // Closing comes after the awaited save, so the dialog stays up while the call runs.
        ClosePermissions();
        Notify.ShowSuccess(Localizer.Get("Permissions saved."));
    }
}
