/*
 * Draws the shipment-order scanning page directly through a RenderTreeBuilder. It renders a
 * filterable, paged list of shipment orders, and then, once scanned lines exist, the scanning
 * input, the draft panel, the scanned-line table, notes and save buttons. A set of dialogs
 * follows. Each part appears or disappears according to fields such as sevkEmirleri,
 * sevkEmriDetaylari, the show and confirmation flags, and the selected order or line. Every
 * handler wired here uses this component as its receiver, so Blazor re-renders after it runs and
 * the markup follows whatever the handler changed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Resources.Localization;
using System;
using System.Linq;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Forms;
using EvtaVex.Shared.Services.Scanning;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Layout.Components;

namespace EvtaVex.Shared.Pages
{
    public partial class Okutma : Microsoft.AspNetCore.Components.ComponentBase, IDisposable
    {
        /// <summary>
        /// Emits the page top to bottom in a fixed order: filter dialogs, the order list or a
        /// warning, the scanning sections, the modal dialogs, and last the column-visibility
        /// dialog. The first argument of each builder call is a literal sequence number that rises
        /// through the method. The diff compares these numbers to decide whether a frame is the
        /// same one as in the last render, so a number reused by another call site, or computed at
        /// run time, would make Blazor patch the wrong element. Loops may repeat their numbers
        /// because every pass is the same call site.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Filter dialogs of the shipment order list
            if (showSevkEmriNoFilter)
            {
                // The order-number filter dialog exists in the tree only while
                // showSevkEmriNoFilter is true. Setting the flag to false from OnClose removes the
                // component on the next render. A null filterSevkEmrino is passed as an empty
                // string, so the dialog never receives null text. The text the user applies is
                // handed to ApplySevkEmriNoFilterAsync as its single string argument.
                builder.OpenComponent<FilterStringModal>(0);
                builder.AddComponentParameter(1, "FilterPropertyName", Localizer.Get("Shipment Order Number"));
                // The field label is looked up through Localizer.Get every time this branch
                // renders, and the same lookup key is used by the matching card filter button and
                // table header.
                builder.AddComponentParameter(2, "FilterText", filterSevkEmrino ?? string.Empty);
                builder.AddComponentParameter(3, "OnApply", EventCallback.Factory.Create<string>(this, ApplySevkEmriNoFilterAsync));
                // The lambda is async only to match the Func<Task> overload of
                // EventCallback.Factory.Create, and awaiting the completed task adds no delay. The
                // re-render that follows the callback is what actually hides the dialog.
                builder.AddComponentParameter(4, "OnClose", EventCallback.Factory.Create(this, async () =>
                {
                    showSevkEmriNoFilter = false;
                    await Task.CompletedTask;
                }));
                builder.CloseComponent();
            }
            if (showCariAdiFilter)
            {
                // The customer-name filter is built the same way, with its own flag, filter field
                // and apply method. It uses the separate sequence range 5 to 9, so the diff never
                // confuses it with the order-number dialog when both flags change between renders.
                builder.OpenComponent<FilterStringModal>(5);
                builder.AddComponentParameter(6, "FilterPropertyName", Localizer.Get("Customer Name"));
                builder.AddComponentParameter(7, "FilterText", filterCariAdi ?? string.Empty);
                builder.AddComponentParameter(8, "OnApply", EventCallback.Factory.Create<string>(this, ApplyCariAdiFilterAsync));
                builder.AddComponentParameter(9, "OnClose", EventCallback.Factory.Create(this, async () =>
                {
                    showCariAdiFilter = false;
                    await Task.CompletedTask;
                }));
                builder.CloseComponent();
            }
            if (showSubeFilter)
            {
                // The branch filter uses sequences 10 to 14. Each of the three flags is tested on
                // its own, and opening one filter never clears another, so up to three
                // FilterStringModal instances can be on screen at once.
                builder.OpenComponent<FilterStringModal>(10);
                builder.AddComponentParameter(11, "FilterPropertyName", Localizer.Get("Branch"));
                builder.AddComponentParameter(12, "FilterText", filterSube ?? string.Empty);
                builder.AddComponentParameter(13, "OnApply", EventCallback.Factory.Create<string>(this, ApplySubeFilterAsync));
                builder.AddComponentParameter(14, "OnClose", EventCallback.Factory.Create(this, async () =>
                {
                    showSubeFilter = false;
                    await Task.CompletedTask;
                }));
                builder.CloseComponent();
            }

            // Shipment order list
            if (sevkEmirleri != null)
            {
                // Only a null sevkEmirleri switches to the warning in the else branch. An empty
                // but non-null list still renders the list component, which then decides how to
                // show zero items.
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "container");
                // RecordListView is generic over the item type. It receives the SevkEmriMaster
                // items plus the slot fragments defined below (Toolbar, ColumnToggle, CardFilters,
                // TableHead, TableRow, Card) and places them itself.
                builder.OpenComponent<RecordListView<SevkEmriMaster>>(17);
                builder.AddComponentParameter(18, "Items", sevkEmirleri);
                // ColSpan 7 matches the seven header cells that TableHead emits: order number,
                // customer, branch, scanned quantity, gross weight, CBM, and the unlabeled action
                // column.
                builder.AddComponentParameter(19, "ColSpan", 7);
                builder.AddComponentParameter(20, "SkeletonHeight", "250px");
                // sevkEmriListesiKapali is the collapsed flag. It is passed in here and inverted
                // by the toolbar button, so the list collapses or expands on the render after each
                // click.
                builder.AddComponentParameter(21, "Collapsed", sevkEmriListesiKapali);
                // TotalItems, PageSize and CurrentPage are read from the pagination object on
                // every render. GoToShipmentPageAsync receives the requested page number, and
                // whatever pagination holds afterwards is what the list shows next.
                builder.AddComponentParameter(22, "TotalItems", pagination.TotalItems);
                builder.AddComponentParameter(23, "PageSize", pagination.PageSize);
                builder.AddComponentParameter(24, "CurrentPage", pagination.CurrentPage);
                builder.AddComponentParameter(25, "OnPageChanged", EventCallback.Factory.Create<int>(this, GoToShipmentPageAsync));
                // The fragments are added with AddAttribute rather than AddComponentParameter. On
                // an open component frame this still sets the parameter of that name, so both
                // forms reach RecordListView the same way.
                builder.AddAttribute(26, "Toolbar", (RenderFragment)(toolbar =>
                {
                    toolbar.OpenElement(27, "button");
                    toolbar.AddAttribute(28, "type", "button");
                    toolbar.AddAttribute(29, "class", "btn btn-outline-secondary btn-sm");
                    // bool.ToString() yields "True" or "False", so the value is lowered to the
                    // "true"/"false" form that ARIA expects. With the list collapsed (flag true),
                    // this renders aria-expanded="false".
                    toolbar.AddAttribute(30, "aria-expanded", (!sevkEmriListesiKapali).ToString().ToLowerInvariant());
                    toolbar.AddAttribute(31, "title", Localizer.Get("Shipment Orders"));
                    // Toggling needs no data call: the handler only inverts the flag. The
                    // automatic re-render after the EventCallback redraws the list together with
                    // this button's icon and label.
                    toolbar.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { sevkEmriListesiKapali = !sevkEmriListesiKapali; }));
                    toolbar.OpenElement(33, "span");
                    // A plus icon shows while the list is collapsed and a dash while it is
                    // expanded. The icon is decorative and hidden from assistive technology with
                    // aria-hidden.
                    toolbar.AddAttribute(34, "class", "bi " + (sevkEmriListesiKapali ? "bi-plus-lg" : "bi-dash-lg"));
                    toolbar.AddAttribute(35, "aria-hidden", "true");
                    toolbar.CloseElement();
                    // The text label is visible only while the list is collapsed, so the collapsed
                    // state still tells the user what the button restores. When expanded, the same
                    // text stays in the DOM as visually-hidden so screen readers still announce
                    // the button's name. The two branches use different sequence numbers because
                    // they are different frames.
                    if (sevkEmriListesiKapali)
                    {
                        toolbar.OpenElement(36, "span");
                        toolbar.AddAttribute(37, "class", "ms-1");
                        toolbar.AddContent(38, Localizer.Get("Shipment Orders"));
                        toolbar.CloseElement();
                    }
                    else
                    {
                        toolbar.OpenElement(39, "span");
                        toolbar.AddAttribute(40, "class", "visually-hidden");
                        toolbar.AddContent(41, Localizer.Get("Shipment Orders"));
                        toolbar.CloseElement();
                    }
                    toolbar.CloseElement();
                }));
                // Here the ColumnToggle slot holds a clear-filters eraser button, not a column
                // chooser. It calls ClearFilterClickedAsync, the same handler as the eraser at the
                // end of the card filter bar, so table and card layouts offer the same reset.
                builder.AddAttribute(42, "ColumnToggle", (RenderFragment)(toggle =>
                {
                    toggle.OpenElement(43, "button");
                    toggle.AddAttribute(44, "class", "transparent-button");
                    toggle.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFilterClickedAsync));
                    // The button holds only an icon, so title supplies the tooltip and aria-label
                    // supplies the accessible name. Both use the same localized text.
                    toggle.AddAttribute(46, "title", Localizer.Get("Clear Filters"));
                    toggle.AddAttribute(47, "aria-label", Localizer.Get("Clear Filters"));
                    toggle.AddMarkupContent(48, "<span class=\"bi eraser-icon\"></span>");
                    toggle.CloseElement();
                }));
                // CardFilters gives the card layout the same three entry points as the funnel
                // buttons in the table header. Each button only sets the matching show flag, which
                // makes the corresponding FilterStringModal at the top of this method appear on
                // the next render.
                builder.AddAttribute(49, "CardFilters", (RenderFragment)(filters =>
                {
                    filters.OpenElement(50, "span");
                    filters.AddAttribute(51, "class", "text-muted me-1");
                    filters.AddContent(52, Localizer.Get("Filter"));
                    filters.AddContent(53, ":");
                    filters.CloseElement();
                    // The single-space markup between buttons stands in for the whitespace that
                    // inline markup would leave between elements, so the buttons do not touch each
                    // other.
                    filters.AddMarkupContent(54, " ");
                    filters.OpenElement(55, "button");
                    filters.AddAttribute(56, "class", "btn btn-outline-secondary btn-sm");
                    filters.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showSevkEmriNoFilter = true; }));
                    filters.AddContent(58, Localizer.Get("Shipment Order Number"));
                    filters.CloseElement();
                    filters.AddMarkupContent(59, " ");
                    filters.OpenElement(60, "button");
                    filters.AddAttribute(61, "class", "btn btn-outline-secondary btn-sm");
                    filters.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showCariAdiFilter = true; }));
                    filters.AddContent(63, Localizer.Get("Customer Name"));
                    filters.CloseElement();
                    filters.AddMarkupContent(64, " ");
                    filters.OpenElement(65, "button");
                    filters.AddAttribute(66, "class", "btn btn-outline-secondary btn-sm");
                    filters.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showSubeFilter = true; }));
                    filters.AddContent(68, Localizer.Get("Branch"));
                    filters.CloseElement();
                    filters.AddMarkupContent(69, " ");
                    filters.OpenElement(70, "button");
                    filters.AddAttribute(71, "class", "transparent-button");
                    filters.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFilterClickedAsync));
                    filters.AddAttribute(73, "title", Localizer.Get("Clear Filters"));
                    filters.AddAttribute(74, "aria-label", Localizer.Get("Clear Filters"));
                    filters.AddMarkupContent(75, "<span class=\"bi eraser-icon\"></span>");
                    filters.CloseElement();
                }));
                // Header cells for the order table. The first three columns carry a funnel button
                // that opens the same filter dialog as the card filter bar. The numeric columns
                // use text-end, matching the right-aligned cells in TableRow.
                builder.AddAttribute(76, "TableHead", (RenderFragment)(head =>
                {
                    head.OpenElement(77, "th");
                    head.AddContent(78, Localizer.Get("Shipment Order Number"));
                    head.AddMarkupContent(79, " ");
                    head.OpenElement(80, "button");
                    head.AddAttribute(81, "class", "transparent-button");
                    // The funnel button is nested inside its th. The two CloseElement calls that
                    // follow end the button first and then the header cell.
                    head.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showSevkEmriNoFilter = true; }));
                    head.AddMarkupContent(83, "<span class=\"bi filter-button-icon\"></span>");
                    head.CloseElement();
                    head.CloseElement();
                    head.AddMarkupContent(84, " ");
                    head.OpenElement(85, "th");
                    head.AddContent(86, Localizer.Get("Customer"));
                    head.AddMarkupContent(87, " ");
                    head.OpenElement(88, "button");
                    head.AddAttribute(89, "class", "transparent-button");
                    head.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showCariAdiFilter = true; }));
                    head.AddMarkupContent(91, "<span class=\"bi filter-button-icon\"></span>");
                    head.CloseElement();
                    head.CloseElement();
                    head.AddMarkupContent(92, " ");
                    head.OpenElement(93, "th");
                    head.AddContent(94, Localizer.Get("Branch"));
                    head.AddMarkupContent(95, " ");
                    head.OpenElement(96, "button");
                    head.AddAttribute(97, "class", "transparent-button");
                    head.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showSubeFilter = true; }));
                    head.AddMarkupContent(99, "<span class=\"bi filter-button-icon\"></span>");
                    head.CloseElement();
                    head.CloseElement();
                    head.AddMarkupContent(100, " ");
                    head.OpenElement(101, "th");
                    head.AddAttribute(102, "class", "text-end");
                    head.AddContent(103, Localizer.Get("Scanned Quantity"));
                    head.CloseElement();
                    head.AddMarkupContent(104, " ");
                    head.OpenElement(105, "th");
                    head.AddAttribute(106, "class", "text-end");
                    head.AddContent(107, Localizer.Get("Gross Weight"));
                    head.CloseElement();
                    head.AddMarkupContent(108, " ");
                    // The CBM heading is literal markup and does not go through Localizer. The
                    // final empty header, fixed at 180px, reserves width for the action column
                    // that holds the Detail, Add and Delete buttons.
                    head.AddMarkupContent(109, "<th class=\"text-end\">CBM</th> <th style=\"width:180px\"></th>");
                }));
                // RenderFragment<SevkEmriMaster> is a function from an order to a fragment. The
                // list view calls it once per item, so sevkEmri inside every handler below is that
                // row's own order, and each button acts on its own row.
                builder.AddAttribute(110, "TableRow", (RenderFragment<SevkEmriMaster>)(sevkEmri => row =>
                {
                    row.OpenElement(111, "tr");
                    row.OpenElement(112, "td");
                    // The order number is written as it is. Unlike customer and branch, it has no
                    // em-dash fallback.
                    row.AddContent(113, sevkEmri.SevkEmriNo);
                    row.CloseElement();
                    row.AddMarkupContent(114, " ");
                    row.OpenElement(115, "td");
                    // A null or empty customer name is shown as an em dash so the cell is never
                    // blank. The branch cell below follows the same rule.
                    row.AddContent(116, string.IsNullOrEmpty(sevkEmri.CariIsim) ? "—" : sevkEmri.CariIsim);
                    row.CloseElement();
                    row.AddMarkupContent(117, " ");
                    row.OpenElement(118, "td");
                    row.AddContent(119, string.IsNullOrEmpty(sevkEmri.SubeAdi) ? "—" : sevkEmri.SubeAdi);
                    row.CloseElement();
                    row.AddMarkupContent(120, " ");
                    row.OpenElement(121, "td");
                    row.AddAttribute(122, "class", "text-end");
                    // Shown as loaded over ordered, for example 3 / 10 when ToplamYuklenenMiktar
                    // is 3 and ToplamSevkMiktar is 10. The three AddContent calls produce one
                    // visible text run.
                    row.AddContent(123, sevkEmri.ToplamYuklenenMiktar);
                    row.AddContent(124, " / ");
                    row.AddContent(125, sevkEmri.ToplamSevkMiktar);
                    row.CloseElement();
                    row.AddMarkupContent(126, " ");
                    row.OpenElement(127, "td");
                    row.AddAttribute(128, "class", "text-end");
                    // N2 formats with the current culture and two decimals, so 1234.5 becomes
                    // "1,234.50" under an en-US culture. The kg unit is added as a separate text
                    // frame.
                    row.AddContent(129, sevkEmri.ToplamGrossAgirlik.ToString("N2"));
                    row.AddContent(130, " kg");
                    row.CloseElement();
                    row.AddMarkupContent(131, " ");
                    row.OpenElement(132, "td");
                    row.AddAttribute(133, "class", "text-end");
                    // CBM uses three decimals, so 0.5 becomes "0.500". The m³ suffix is passed as
                    // markup but contains no tags, so it shows as plain text.
                    row.AddContent(134, sevkEmri.ToplamCBM.ToString("N3"));
                    row.AddMarkupContent(135, " m³");
                    row.CloseElement();
                    row.AddMarkupContent(136, " ");
                    row.OpenElement(137, "td");
                    // The last cell groups three actions. Detail is a plain button element, while
                    // Add and Delete are WriteButton components that take their label through
                    // ChildContent.
                    row.OpenElement(138, "button");
                    row.AddAttribute(139, "class", "btn btn-info btn-sm py-0 px-1 me-1");
                    // Detail passes the whole order object to MasterModalButtonClicked. The
                    // order-lines dialog near the end of this method is drawn while
                    // selectedSevkEmri is non-null, and it lists selectedSevkEmriDetayCollection.
                    row.AddAttribute(140, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MasterModalButtonClicked(sevkEmri)));
                    row.AddContent(141, Localizer.Get("Detail"));
                    row.CloseElement();
                    row.AddMarkupContent(142, " ");
                    row.OpenComponent<WriteButton>(143);
                    row.AddComponentParameter(144, "Class", "btn btn-success btn-sm py-0 px-1 me-1");
                    // Add and Delete pass only SevkEmriNo, not the order object. OnClick is an
                    // EventCallback bound to this component, so the page re-renders when the
                    // handler finishes.
                    row.AddComponentParameter(145, "OnClick", EventCallback.Factory.Create(this, () => AddOrderToShipmentAsync(sevkEmri.SevkEmriNo)));
                    row.AddAttribute(146, "ChildContent", (RenderFragment)(content => content.AddContent(147, Localizer.Get("Add"))));
                    row.CloseComponent();
                    row.AddMarkupContent(148, " ");
                    row.OpenComponent<WriteButton>(149);
                    row.AddComponentParameter(150, "Class", "btn btn-outline-danger btn-sm py-0 px-1");
                    // The delete confirmation dialog further down is drawn while
                    // deleteConfirmation is true. Its Yes and No buttons call
                    // DeleteConfirmationYes and DeleteConfirmationNo.
                    row.AddComponentParameter(151, "OnClick", EventCallback.Factory.Create(this, () => ShowDeleteConfirmation(sevkEmri.SevkEmriNo)));
                    row.AddAttribute(152, "ChildContent", (RenderFragment)(content => content.AddContent(153, Localizer.Get("Delete"))));
                    row.CloseComponent();
                    row.CloseElement();
                    row.CloseElement();
                }));
                // Card presents the same order as a FlipCard. The title is the order number and
                // the badge repeats loaded over ordered. The front shows customer, branch, gross
                // weight and CBM; the back shows both quantities and the customer. Actions repeats
                // the row's three buttons with the same handlers. Table and card each have their
                // own copy of every field and action, so a change to one must be made to the other
                // as well.
                builder.AddAttribute(154, "Card", (RenderFragment<SevkEmriMaster>)(sevkEmri => card =>
                {
                    card.OpenComponent<FlipCard>(155);
                    card.AddComponentParameter(156, "Title", sevkEmri.SevkEmriNo);
                    card.AddComponentParameter(157, "Accent", "#7C5CFF");
                    card.AddAttribute(158, "Badge", (RenderFragment)(badge =>
                    {
                        // The badge gives the same loaded-over-ordered figure as the table's
                        // Scanned Quantity cell, for instance 3 / 10.
                        badge.AddContent(159, sevkEmri.ToplamYuklenenMiktar);
                        badge.AddContent(160, " / ");
                        badge.AddContent(161, sevkEmri.ToplamSevkMiktar);
                    }));
                    card.AddAttribute(162, "Front", (RenderFragment)(front =>
                    {
                        front.OpenElement(163, "div");
                        front.AddAttribute(164, "class", "flip-card-name");
                        // Empty customer and branch names fall back to an em dash here too,
                        // matching the table row.
                        front.AddContent(165, string.IsNullOrEmpty(sevkEmri.CariIsim) ? "—" : sevkEmri.CariIsim);
                        front.CloseElement();
                        front.AddMarkupContent(166, " ");
                        front.OpenElement(167, "div");
                        front.AddAttribute(168, "class", "flip-field");
                        front.OpenElement(169, "span");
                        front.AddAttribute(170, "class", "flip-field-label");
                        front.AddContent(171, Localizer.Get("Branch"));
                        front.CloseElement();
                        front.AddMarkupContent(172, " ");
                        front.OpenElement(173, "span");
                        front.AddAttribute(174, "class", "flip-field-value");
                        front.AddContent(175, string.IsNullOrEmpty(sevkEmri.SubeAdi) ? "—" : sevkEmri.SubeAdi);
                        front.CloseElement();
                        front.CloseElement();
                        front.AddMarkupContent(176, " ");
                        front.OpenElement(177, "div");
                        front.AddAttribute(178, "class", "flip-field");
                        front.OpenElement(179, "span");
                        front.AddAttribute(180, "class", "flip-field-label");
                        front.AddContent(181, Localizer.Get("Gross Weight"));
                        front.CloseElement();
                        front.AddMarkupContent(182, " ");
                        front.OpenElement(183, "span");
                        front.AddAttribute(184, "class", "flip-field-value");
                        // The weight uses the same N2 culture formatting and kg suffix as the
                        // table cell, so both layouts show identical text.
                        front.AddContent(185, sevkEmri.ToplamGrossAgirlik.ToString("N2"));
                        front.AddContent(186, " kg");
                        front.CloseElement();
                        front.CloseElement();
                        front.AddMarkupContent(187, " ");
                        front.OpenElement(188, "div");
                        front.AddAttribute(189, "class", "flip-field");
                        // The CBM label is fixed markup rather than a localized string, as in the
                        // table header.
                        front.AddMarkupContent(190, "<span class=\"flip-field-label\">CBM</span> ");
                        front.OpenElement(191, "span");
                        front.AddAttribute(192, "class", "flip-field-value");
                        front.AddContent(193, sevkEmri.ToplamCBM.ToString("N3"));
                        front.AddMarkupContent(194, " m³");
                        front.CloseElement();
                        front.CloseElement();
                    }));
                    card.AddAttribute(195, "Back", (RenderFragment)(back =>
                    {
                        back.OpenElement(196, "div");
                        back.AddAttribute(197, "class", "flip-field");
                        back.OpenElement(198, "span");
                        back.AddAttribute(199, "class", "flip-field-label");
                        // The back lists ToplamSevkMiktar and ToplamYuklenenMiktar as separately
                        // labelled fields, instead of the combined figure in the badge.
                        back.AddContent(200, Localizer.Get("Shipment Order Quantity"));
                        back.CloseElement();
                        back.AddMarkupContent(201, " ");
                        back.OpenElement(202, "span");
                        back.AddAttribute(203, "class", "flip-field-value");
                        back.AddContent(204, sevkEmri.ToplamSevkMiktar);
                        back.CloseElement();
                        back.CloseElement();
                        back.AddMarkupContent(205, " ");
                        back.OpenElement(206, "div");
                        back.AddAttribute(207, "class", "flip-field");
                        back.OpenElement(208, "span");
                        back.AddAttribute(209, "class", "flip-field-label");
                        back.AddContent(210, Localizer.Get("Scanned Quantity"));
                        back.CloseElement();
                        back.AddMarkupContent(211, " ");
                        back.OpenElement(212, "span");
                        back.AddAttribute(213, "class", "flip-field-value");
                        back.AddContent(214, sevkEmri.ToplamYuklenenMiktar);
                        back.CloseElement();
                        back.CloseElement();
                        back.AddMarkupContent(215, " ");
                        back.OpenElement(216, "div");
                        back.AddAttribute(217, "class", "flip-field");
                        back.OpenElement(218, "span");
                        back.AddAttribute(219, "class", "flip-field-label");
                        back.AddContent(220, Localizer.Get("Customer"));
                        back.CloseElement();
                        back.AddMarkupContent(221, " ");
                        back.OpenElement(222, "span");
                        back.AddAttribute(223, "class", "flip-field-value");
                        back.AddContent(224, string.IsNullOrEmpty(sevkEmri.CariIsim) ? "—" : sevkEmri.CariIsim);
                        back.CloseElement();
                        back.CloseElement();
                    }));
                    card.AddAttribute(225, "Actions", (RenderFragment)(actions =>
                    {
                        actions.OpenElement(226, "button");
                        actions.AddAttribute(227, "class", "btn btn-info btn-sm");
                        // Card actions mirror the table row. Detail hands over the order object,
                        // while Add and Delete pass only the order number, to the same three
                        // handlers.
                        actions.AddAttribute(228, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MasterModalButtonClicked(sevkEmri)));
                        actions.AddContent(229, Localizer.Get("Detail"));
                        actions.CloseElement();
                        actions.AddMarkupContent(230, " ");
                        actions.OpenComponent<WriteButton>(231);
                        actions.AddComponentParameter(232, "Class", "btn btn-success btn-sm");
                        actions.AddComponentParameter(233, "OnClick", EventCallback.Factory.Create(this, () => AddOrderToShipmentAsync(sevkEmri.SevkEmriNo)));
                        actions.AddAttribute(234, "ChildContent", (RenderFragment)(content => content.AddContent(235, Localizer.Get("Add"))));
                        actions.CloseComponent();
                        actions.AddMarkupContent(236, " ");
                        actions.OpenComponent<WriteButton>(237);
                        actions.AddComponentParameter(238, "Class", "btn btn-outline-danger btn-sm");
                        actions.AddComponentParameter(239, "OnClick", EventCallback.Factory.Create(this, () => ShowDeleteConfirmation(sevkEmri.SevkEmriNo)));
                        actions.AddAttribute(240, "ChildContent", (RenderFragment)(content => content.AddContent(241, Localizer.Get("Delete"))));
                        actions.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                // This branch is reached only when sevkEmirleri is null. The list component is
                // then absent, together with its filter buttons, paging and clear-filters control,
                // and only this warning is shown.
                builder.OpenElement(242, "div");
                builder.AddAttribute(243, "class", "container");
                builder.OpenElement(244, "div");
                builder.AddAttribute(245, "class", "alert alert-warning");
                builder.AddAttribute(246, "role", "alert");
                builder.AddContent(247, Localizer.Get("Shipment orders couldn't be found..."));
                builder.CloseElement();
                builder.CloseElement();
            }

            // Scanning area and scanned lines
            if (sevkEmriDetaylari.Any())
            {
                // The whole scanning block depends on sevkEmriDetaylari having at least one line.
                // Any() throws ArgumentNullException on a null sequence, so this field must be
                // non-null on every render. The same condition gates the notes and save section
                // further down.
                builder.OpenElement(248, "div");
                builder.AddAttribute(249, "class", "container mt-3");
                // The offline banner shows while systemUnreachable is true. Its text says nothing
                // was saved and suggests saving as a draft, and it sits above the draft panel and
                // the scanning controls.
                if (systemUnreachable)
                {
                    builder.OpenElement(250, "div");
                    builder.AddAttribute(251, "class", "row justify-content-center mt-2");
                    builder.OpenElement(252, "div");
                    builder.AddAttribute(253, "class", "col-auto");
                    builder.OpenElement(254, "div");
                    builder.AddAttribute(255, "class", "alert alert-warning py-2 mb-0 small");
                    builder.AddAttribute(256, "role", "alert");
                    builder.AddMarkupContent(257, "<i class=\"bi bi-wifi-off\"></i> ");
                    builder.AddContent(258, Localizer.Get("No internet connection — nothing was saved. Save as draft and try again when back online."));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // The draft panel shows while showDraftList is true. Its states are checked in
                // order: a spinner while draftListLoading is true, a "No drafts yet" note when
                // draftList is empty, and otherwise one list item per draft. draftList is read
                // with Any(), so it must not be null once loading has ended.
                if (showDraftList)
                {
                    builder.OpenElement(259, "div");
                    builder.AddAttribute(260, "class", "card mt-2");
                    builder.OpenElement(261, "div");
                    builder.AddAttribute(262, "class", "card-header py-2 bg-light d-flex justify-content-between align-items-center");
                    builder.OpenElement(263, "strong");
                    builder.AddContent(264, Localizer.Get("Load drafts"));
                    builder.CloseElement();
                    builder.AddMarkupContent(265, " ");
                    builder.OpenElement(266, "button");
                    builder.AddAttribute(267, "type", "button");
                    builder.AddAttribute(268, "class", "btn-close btn-sm");
                    builder.AddAttribute(269, "aria-label", Localizer.Get("Close"));
                    // Closing the panel only clears showDraftList. It leaves draftList and the
                    // loading flag untouched, so the next opening starts from whatever they hold.
                    builder.AddAttribute(270, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showDraftList = false; }));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(271, " ");
                    builder.OpenElement(272, "div");
                    builder.AddAttribute(273, "class", "card-body p-2");
                    if (draftListLoading)
                    {
                        // The spinner is constant markup carrying role="status", which marks it as
                        // a status region for assistive technology.
                        builder.AddMarkupContent(274, "<div class=\"d-flex justify-content-center py-3\"><div class=\"spinner-border spinner-border-sm text-primary\" role=\"status\"></div></div>");
                    }
                    else if (!draftList.Any())
                    {
                        builder.OpenElement(275, "p");
                        builder.AddAttribute(276, "class", "mb-0 small text-muted");
                        builder.AddContent(277, Localizer.Get("No drafts yet."));
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(278, "ul");
                        builder.AddAttribute(279, "class", "list-group list-group-flush");
                        // Each foreach iteration has its own draftItem variable, so the Load, Move
                        // to system and Delete lambdas each keep the draft of their own row. All
                        // items share sequence numbers 280 to 323 because they come from the same
                        // call sites.
                        foreach (var draftItem in draftList)
                        {
                            builder.OpenElement(280, "li");
                            builder.AddAttribute(281, "class", "list-group-item px-2 py-2");
                            builder.OpenElement(282, "div");
                            builder.AddAttribute(283, "class", "d-flex flex-wrap align-items-center gap-2");
                            builder.OpenElement(284, "span");
                            builder.AddAttribute(285, "class", "fw-bold");
                            // TmpCode, CreatedAt and the counts are written as they are.
                            // ScannedCount over TotalPackageCount shows progress, for example 12 /
                            // 40 for a draft with twelve of forty packages scanned.
                            builder.AddContent(286, draftItem.TmpCode);
                            builder.CloseElement();
                            // Origin decides the badge: a Local draft is marked as kept on this
                            // device, and any other origin is marked as held in the system.
                            if (draftItem.Origin == TmpOrigin.Local)
                            {
                                builder.OpenElement(287, "span");
                                builder.AddAttribute(288, "class", "badge bg-warning text-dark");
                                builder.AddContent(289, Localizer.Get("On this device"));
                                builder.CloseElement();
                            }
                            else
                            {
                                builder.OpenElement(290, "span");
                                builder.AddAttribute(291, "class", "badge bg-success-subtle text-success-emphasis");
                                builder.AddContent(292, Localizer.Get("In the system"));
                                builder.CloseElement();
                            }
                            builder.OpenElement(293, "span");
                            builder.AddAttribute(294, "class", "small text-muted");
                            builder.AddContent(295, draftItem.CreatedAt);
                            builder.CloseElement();
                            builder.AddMarkupContent(296, " ");
                            builder.OpenElement(297, "span");
                            builder.AddAttribute(298, "class", "badge bg-light text-dark");
                            builder.AddContent(299, draftItem.ScannedCount);
                            builder.AddContent(300, " / ");
                            builder.AddContent(301, draftItem.TotalPackageCount);
                            builder.CloseElement();
                            // The update stamp appears only when it is non-empty and differs from
                            // CreatedAt. The comparison is between strings, so an identical text
                            // stamp counts as never updated.
                            if (!string.IsNullOrEmpty(draftItem.UpdatedAt) && draftItem.UpdatedAt != draftItem.CreatedAt)
                            {
                                builder.OpenElement(302, "span");
                                builder.AddAttribute(303, "class", "small text-muted");
                                builder.AddContent(304, Localizer.Get("Updated"));
                                builder.AddContent(305, ": ");
                                builder.AddContent(306, draftItem.UpdatedAt);
                                builder.CloseElement();
                            }
                            builder.OpenElement(307, "div");
                            builder.AddAttribute(308, "class", "ms-auto d-flex gap-1");
                            builder.OpenElement(309, "button");
                            builder.AddAttribute(310, "type", "button");
                            builder.AddAttribute(311, "class", "btn btn-sm btn-primary");
                            // Load is a plain button that hands the draft entry itself to
                            // LoadDraftAsync. The other two actions use WriteButton.
                            builder.AddAttribute(312, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadDraftAsync(draftItem)));
                            builder.AddContent(313, Localizer.Get("Load"));
                            builder.CloseElement();
                            // Only Local drafts get the Move to system button, which calls
                            // PromoteDraftAsync. Load and Delete appear for drafts of every
                            // origin, and Delete calls DeleteDraftAsync with the entry.
                            if (draftItem.Origin == TmpOrigin.Local)
                            {
                                builder.OpenComponent<WriteButton>(314);
                                builder.AddComponentParameter(315, "Class", "btn btn-sm btn-outline-success");
                                builder.AddComponentParameter(316, "OnClick", EventCallback.Factory.Create(this, () => PromoteDraftAsync(draftItem)));
                                builder.AddAttribute(317, "ChildContent", (RenderFragment)(content => content.AddContent(318, Localizer.Get("Move to system"))));
                                builder.CloseComponent();
                            }
                            builder.OpenComponent<WriteButton>(319);
                            builder.AddComponentParameter(320, "Class", "btn btn-sm btn-outline-danger");
                            builder.AddComponentParameter(321, "OnClick", EventCallback.Factory.Create(this, () => DeleteDraftAsync(draftItem)));
                            builder.AddAttribute(322, "ChildContent", (RenderFragment)(content => content.AddContent(323, Localizer.Get("Delete"))));
                            builder.CloseComponent();
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // Closes the container that holds the offline banner and the draft panel. The
                // scanning controls that follow live in a separate container.
                builder.CloseElement();

                builder.OpenElement(324, "div");
                builder.AddAttribute(325, "class", "container my-3");
                // The camera/keyboard switch appears only when ScanMode.ShowCameraOption is true.
                // Otherwise ScanMode.Mode stays at whatever it already holds. The active mode's
                // button gets the solid btn-primary style and the other the outline style.
                // Clicking either calls SetScanModeAsync with that mode.
                if (ScanMode.ShowCameraOption)
                {
                    builder.OpenElement(326, "div");
                    builder.AddAttribute(327, "class", "row justify-content-center mb-2");
                    builder.OpenElement(328, "div");
                    builder.AddAttribute(329, "class", "col-auto");
                    builder.OpenElement(330, "div");
                    builder.AddAttribute(331, "class", "btn-group btn-group-sm scan-mode-group");
                    builder.AddAttribute(332, "role", "group");
                    builder.AddAttribute(333, "aria-label", Localizer.Get("Barcode Number"));
                    builder.OpenElement(334, "button");
                    builder.AddAttribute(335, "type", "button");
                    builder.AddAttribute(336, "class", "btn " + (ScanMode.Mode == ScanInputMode.Camera ? "btn-primary" : "btn-outline-primary"));
                    builder.AddAttribute(337, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetScanModeAsync(ScanInputMode.Camera)));
                    builder.AddMarkupContent(338, "<i class=\"bi bi-camera\"></i> ");
                    builder.AddContent(339, Localizer.Get("Camera scanning"));
                    builder.CloseElement();
                    builder.AddMarkupContent(340, " ");
                    builder.OpenElement(341, "button");
                    builder.AddAttribute(342, "type", "button");
                    builder.AddAttribute(343, "class", "btn " + (ScanMode.Mode == ScanInputMode.Wedge ? "btn-primary" : "btn-outline-primary"));
                    builder.AddAttribute(344, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetScanModeAsync(ScanInputMode.Wedge)));
                    builder.AddMarkupContent(345, "<i class=\"bi bi-upc-scan\"></i> ");
                    builder.AddContent(346, Localizer.Get("Keyboard / HID reader"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // The permission warning shows while cameraPermissionBlocked is true, whatever the
                // current mode. The settings shortcut appears only when
                // ScanMode.CanOpenPermissionSettings is true and calls OpenCameraSettingsAsync.
                // Without it, the text gives the path to change the permission by hand.
                if (cameraPermissionBlocked)
                {
                    builder.OpenElement(347, "div");
                    builder.AddAttribute(348, "class", "row justify-content-center mb-2");
                    builder.OpenElement(349, "div");
                    builder.AddAttribute(350, "class", "col-12 col-md-8");
                    builder.OpenElement(351, "div");
                    builder.AddAttribute(352, "class", "alert alert-warning py-2 mb-0");
                    builder.AddAttribute(353, "role", "alert");
                    builder.OpenElement(354, "div");
                    builder.AddAttribute(355, "class", "fw-semibold");
                    builder.AddMarkupContent(356, "<i class=\"bi bi-camera-video-off me-1\"></i>");
                    builder.AddContent(357, Localizer.Get("Camera permission is required."));
                    builder.CloseElement();
                    builder.AddMarkupContent(358, " ");
                    builder.OpenElement(359, "div");
                    builder.AddAttribute(360, "class", "small mt-1");
                    builder.AddContent(361, Localizer.Get("To scan with the camera, turn on the Camera permission: Settings > Apps > EvtaVex > Permissions > Camera."));
                    builder.CloseElement();
                    if (ScanMode.CanOpenPermissionSettings)
                    {
                        builder.OpenElement(362, "button");
                        builder.AddAttribute(363, "type", "button");
                        builder.AddAttribute(364, "class", "btn btn-sm btn-outline-secondary mt-2");
                        builder.AddAttribute(365, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCameraSettingsAsync));
                        builder.AddMarkupContent(366, "<i class=\"bi bi-gear me-1\"></i>");
                        builder.AddContent(367, Localizer.Get("Open settings"));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // Camera mode draws the BarcodeScanner component and routes each decoded string to
                // OnCameraScanAsync. Every other mode, including Wedge, gets the text input in the
                // else branch instead.
                if (ScanMode.Mode == ScanInputMode.Camera)
                {
                    builder.OpenElement(368, "div");
                    builder.AddAttribute(369, "class", "row justify-content-center");
                    builder.OpenElement(370, "div");
                    builder.AddAttribute(371, "class", "col-12");
                    builder.OpenComponent<BarcodeScanner>(372);
                    // TorchSupported is read from ScanMode.Capabilities.HasTorch on every render,
                    // so the scanner receives the current value each time the page redraws.
                    builder.AddComponentParameter(373, "TorchSupported", ScanMode.Capabilities.HasTorch);
                    builder.AddComponentParameter(374, "OnScanned", EventCallback.Factory.Create<string>(this, OnCameraScanAsync));
                    builder.CloseComponent();
                    // The last-scan badge shows only once lastScanStatus is non-null. It is green
                    // when lastScanOk is true and red otherwise, and it exists only in camera
                    // mode.
                    if (lastScanStatus != null)
                    {
                        builder.OpenElement(375, "div");
                        builder.AddAttribute(376, "class", "text-center mt-2");
                        builder.OpenElement(377, "span");
                        builder.AddAttribute(378, "class", "badge " + (lastScanOk ? "bg-success" : "bg-danger"));
                        builder.AddContent(379, lastScanStatus);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(380, "div");
                    builder.AddAttribute(381, "class", "row align-items-center justify-content-center");
                    builder.OpenElement(382, "div");
                    builder.AddAttribute(383, "class", "col-auto");
                    builder.OpenElement(384, "p");
                    builder.AddAttribute(385, "class", "mb-0 fw-bold");
                    builder.AddContent(386, Localizer.Get("Barcode Number"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(387, " ");
                    builder.OpenElement(388, "div");
                    builder.AddAttribute(389, "class", "col-auto");
                    // Text input for typed and keyboard-wedge barcodes. Attribute order matters to
                    // the renderer: value and its oninput binder are followed directly by
                    // SetUpdatesAttributeName, and the element reference is captured after all
                    // attributes.
                    builder.OpenElement(390, "input");
                    builder.AddAttribute(391, "type", "text");
                    builder.AddAttribute(392, "class", "form-control");
                    builder.AddAttribute(393, "style", "max-width:300px;");
                    // Blazor omits an attribute whose value is null. inputmode="none" is emitted
                    // only for a wedge reader on a coarse-pointer device, which keeps the
                    // on-screen keyboard closed while the hardware reader types. In every other
                    // case the attribute is absent.
                    builder.AddAttribute(394, "inputmode", ScanMode.Mode == ScanInputMode.Wedge && ScanMode.Capabilities.CoarsePointer ? "none" : null);
                    builder.AddAttribute(395, "autocomplete", "off");
                    // A boolean disabled attribute is rendered only when true, so the field is
                    // editable unless ReadOnlyState.IsReadOnly is set. The explanatory title
                    // exists only in read-only mode and is null, and so omitted, otherwise.
                    builder.AddAttribute(396, "disabled", ReadOnlyState.IsReadOnly);
                    builder.AddAttribute(397, "title", ReadOnlyState.IsReadOnly ? Localizer.Get("Your subscription has expired — data is read-only. Renew to save changes.") : null);
                    // Key presses go to HandleBarcodeKeyDownAsync and committed changes to
                    // HandleBarcodeChangeAsync. In the browser, keydown fires before the input and
                    // change events of the same keystroke.
                    builder.AddAttribute(398, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleBarcodeKeyDownAsync));
                    // Focus and blur only record whether the field has focus. The wedge status
                    // line below reads barcodeInputFocused to show either "Ready to scan" or the
                    // refocus prompt, and the re-render after each event keeps that line current.
                    builder.AddAttribute(399, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => { barcodeInputFocused = true; }));
                    builder.AddAttribute(400, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, () => { barcodeInputFocused = false; }));
                    builder.AddAttribute(401, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleBarcodeChangeAsync));
                    // Two-way binding written out by hand. value shows barcodeNumber, and the
                    // oninput binder stores every keystroke back into it.
                    // SetUpdatesAttributeName("value") tells the renderer that this event updates
                    // value, so a re-render does not overwrite what the user is typing. It must
                    // directly follow the binder attribute it refers to.
                    builder.AddAttribute(402, "value", BindConverter.FormatValue(barcodeNumber));
                    builder.AddAttribute(403, "oninput", EventCallback.Factory.CreateBinder(this, value => barcodeNumber = value, barcodeNumber));
                    builder.SetUpdatesAttributeName("value");
                    // Stores the input's ElementReference in barcodeInput on each render, so other
                    // members can address this element. It comes after every attribute, because
                    // the builder requires an element's attributes before any other of its frames.
                    builder.AddElementReferenceCapture(404, value => barcodeInput = value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    // The focus indicator appears only for a wedge reader, which types into
                    // whatever holds focus. It is hidden in read-only mode, where the field is
                    // disabled. When focus is lost, the prompt button calls
                    // FocusBarcodeInputAsync.
                    if (ScanMode.Mode == ScanInputMode.Wedge && !ReadOnlyState.IsReadOnly)
                    {
                        builder.OpenElement(405, "div");
                        builder.AddAttribute(406, "class", "row justify-content-center mt-1");
                        builder.OpenElement(407, "div");
                        builder.AddAttribute(408, "class", "col-auto");
                        if (barcodeInputFocused)
                        {
                            builder.OpenElement(409, "span");
                            builder.AddAttribute(410, "class", "badge bg-success-subtle text-success-emphasis");
                            builder.AddMarkupContent(411, "<i class=\"bi bi-check-circle\"></i> ");
                            builder.AddContent(412, Localizer.Get("Ready to scan"));
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(413, "button");
                            builder.AddAttribute(414, "type", "button");
                            builder.AddAttribute(415, "class", "btn btn-link btn-sm p-0 text-decoration-none");
                            builder.AddAttribute(416, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FocusBarcodeInputAsync));
                            builder.AddMarkupContent(417, "<i class=\"bi bi-exclamation-triangle text-warning\"></i> ");
                            builder.AddContent(418, Localizer.Get("Focus lost — tap the field"));
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
                builder.AddMarkupContent(419, " ");

                // Container for the scanned-line list, still inside the Any() block opened above.
                builder.OpenElement(420, "div");
                builder.AddAttribute(421, "class", "container");
                // Table of scanned lines, shown with wide scrolling and without pagination.
                // ColSpan takes ScanColumnCount because the header width varies: from 2 to 12
                // cells, depending on how many of the ten OShow flags are true.
                builder.OpenComponent<RecordListView<SevkEmriDetay>>(422);
                builder.AddComponentParameter(423, "Items", sevkEmriDetaylari);
                builder.AddComponentParameter(424, "WideScroll", true);
                builder.AddComponentParameter(425, "ColSpan", ScanColumnCount);
                builder.AddComponentParameter(426, "SkeletonHeight", "260px");
                builder.AddComponentParameter(427, "ShowPagination", false);
                builder.AddAttribute(428, "ColumnToggle", (RenderFragment)(toggle =>
                {
                    toggle.OpenElement(429, "button");
                    toggle.AddAttribute(430, "class", "btn btn-outline-secondary btn-sm");
                    // This ColumnToggle button opens the visibility dialog at the end of this
                    // method by setting showOHideColumns.
                    toggle.AddAttribute(431, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showOHideColumns = true; }));
                    toggle.AddContent(432, Localizer.Get("Hide Columns"));
                    toggle.CloseElement();
                }));
                builder.AddAttribute(433, "TableHead", (RenderFragment)(head =>
                {
                    // Each optional header is emitted only when its OShow flag is true. TableRow
                    // tests the same flags in the same order, so header and body cells stay
                    // aligned. A new column needs a flag test in both places plus a checkbox in
                    // the visibility dialog.
                    if (OShowSevkEmriNo)
                    {
                        head.OpenElement(434, "th");
                        head.AddAttribute(435, "scope", "col");
                        head.AddAttribute(436, "style", "min-width:160px;");
                        head.AddContent(437, Localizer.Get("Shipment Order Number"));
                        head.CloseElement();
                    }
                    if (OShowSevkEmriSira)
                    {
                        head.OpenElement(438, "th");
                        head.AddAttribute(439, "scope", "col");
                        head.AddAttribute(440, "style", "max-width:60px;");
                        head.AddContent(441, Localizer.Get("Shipment Order Line"));
                        head.CloseElement();
                    }
                    if (OShowSiparisNumarasi)
                    {
                        head.OpenElement(442, "th");
                        head.AddAttribute(443, "scope", "col");
                        head.AddAttribute(444, "style", "min-width:160px;");
                        head.AddContent(445, Localizer.Get("Customer Order Number"));
                        head.CloseElement();
                    }
                    if (OShowSiparisSira)
                    {
                        head.OpenElement(446, "th");
                        head.AddAttribute(447, "scope", "col");
                        head.AddAttribute(448, "style", "max-width:60px");
                        head.AddContent(449, Localizer.Get("Order Line Number"));
                        head.CloseElement();
                    }
                    if (OShowCariIsim)
                    {
                        head.OpenElement(450, "th");
                        head.AddAttribute(451, "scope", "col");
                        head.AddAttribute(452, "style", "min-width:100px;");
                        head.AddContent(453, Localizer.Get("Customer Name"));
                        head.CloseElement();
                    }
                    if (OShowStokKodu)
                    {
                        head.OpenElement(454, "th");
                        head.AddAttribute(455, "scope", "col");
                        head.AddAttribute(456, "style", "min-width:160px;");
                        head.AddContent(457, Localizer.Get("Product Code"));
                        head.CloseElement();
                    }
                    if (OShowStokAdi)
                    {
                        head.OpenElement(458, "th");
                        head.AddAttribute(459, "scope", "col");
                        head.AddAttribute(460, "style", "min-width:100px;");
                        head.AddContent(461, Localizer.Get("Product Name"));
                        head.CloseElement();
                    }
                    if (OShowSevkEmriMiktar)
                    {
                        head.OpenElement(462, "th");
                        head.AddAttribute(463, "scope", "col");
                        head.AddAttribute(464, "style", "max-width:70px");
                        head.AddContent(465, Localizer.Get("Shipment Order Quantity"));
                        head.CloseElement();
                    }
                    if (OShowToplamPaketAdedi)
                    {
                        head.OpenElement(466, "th");
                        head.AddAttribute(467, "scope", "col");
                        head.AddAttribute(468, "style", "max-width:70px");
                        head.AddContent(469, Localizer.Get("Total Package Quantity"));
                        head.CloseElement();
                    }
                    if (OShowOkutulanMiktar)
                    {
                        head.OpenElement(470, "th");
                        head.AddAttribute(471, "scope", "col");
                        head.AddAttribute(472, "style", "max-width:70px");
                        head.AddContent(473, Localizer.Get("Scanned Quantity"));
                        head.CloseElement();
                    }
                    // The Detail and Remove headers are emitted regardless of the flags, matching
                    // the two fixed cells at the end of every row.
                    head.OpenElement(474, "th");
                    head.AddAttribute(475, "scope", "col");
                    head.AddAttribute(476, "style", "max-width:70px");
                    head.AddContent(477, Localizer.Get("Detail"));
                    head.CloseElement();
                    head.AddMarkupContent(478, " ");
                    head.OpenElement(479, "th");
                    head.AddAttribute(480, "scope", "col");
                    head.AddAttribute(481, "style", "max-width:70px");
                    head.AddContent(482, Localizer.Get("Remove"));
                    head.CloseElement();
                }));
                builder.AddAttribute(483, "TableRow", (RenderFragment<SevkEmriDetay>)(item => row =>
                {
                    // A line counts as complete when scanned packages reach the package total: 4
                    // of 4 gives text-success, and 3 of 4 gives text-danger. A line whose total is
                    // 0 is green from the start, since 0 >= 0.
                    string scannedClass = item.OkutulanMiktar >= item.ToplamPaketAdedi ? "text-success" : "text-danger";
                    row.OpenElement(484, "tr");
                    if (OShowSevkEmriNo)
                    {
                        row.OpenElement(485, "td");
                        row.AddContent(486, item.SevkEmriNo);
                        row.CloseElement();
                    }
                    if (OShowSevkEmriSira)
                    {
                        row.OpenElement(487, "td");
                        row.AddContent(488, item.SevkEmriSira);
                        row.CloseElement();
                    }
                    if (OShowSiparisNumarasi)
                    {
                        row.OpenElement(489, "td");
                        row.AddContent(490, item.SiparisNumarasi);
                        row.CloseElement();
                    }
                    if (OShowSiparisSira)
                    {
                        row.OpenElement(491, "td");
                        row.AddContent(492, item.SiparisSira);
                        row.CloseElement();
                    }
                    if (OShowCariIsim)
                    {
                        row.OpenElement(493, "td");
                        row.AddContent(494, item.CariIsim);
                        row.CloseElement();
                    }
                    if (OShowStokKodu)
                    {
                        row.OpenElement(495, "td");
                        row.AddContent(496, item.StokKodu);
                        row.CloseElement();
                    }
                    if (OShowStokAdi)
                    {
                        row.OpenElement(497, "td");
                        row.AddContent(498, item.StokAdi);
                        row.CloseElement();
                    }
                    if (OShowSevkEmriMiktar)
                    {
                        row.OpenElement(499, "td");
                        row.AddAttribute(500, "style", "max-width:70px");
                        row.AddContent(501, item.SevkEmriMiktar);
                        row.CloseElement();
                    }
                    if (OShowToplamPaketAdedi)
                    {
                        row.OpenElement(502, "td");
                        row.AddAttribute(503, "style", "max-width:70px");
                        row.AddContent(504, item.ToplamPaketAdedi);
                        row.CloseElement();
                    }
                    if (OShowOkutulanMiktar)
                    {
                        // Only the scanned-quantity cell is coloured, using scannedClass computed
                        // at the top of the row.
                        row.OpenElement(505, "td");
                        row.AddAttribute(506, "style", "max-width:70px");
                        row.AddAttribute(507, "class", scannedClass);
                        row.AddContent(508, item.OkutulanMiktar);
                        row.CloseElement();
                    }
                    row.OpenElement(509, "td");
                    row.AddAttribute(510, "style", "max-width:70px");
                    row.OpenElement(511, "button");
                    row.AddAttribute(512, "style", "background-color:transparent;text-decoration:underline;border-color:transparent;color:darkblue");
                    // Detail and Remove receive the line object itself. The package dialog near
                    // the end of this method is drawn while selectedSevkEmriDetay is non-null.
                    row.AddAttribute(513, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DetailButtonClicked(item)));
                    row.AddContent(514, Localizer.Get("Detail"));
                    row.CloseElement();
                    row.CloseElement();
                    row.AddMarkupContent(515, " ");
                    row.OpenElement(516, "td");
                    row.AddAttribute(517, "style", "max-width:90px");
                    row.OpenElement(518, "button");
                    row.AddAttribute(519, "class", "btn btn-danger");
                    row.AddAttribute(520, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveButtonClicked(item)));
                    row.AddContent(521, Localizer.Get("Remove"));
                    row.CloseElement();
                    row.CloseElement();
                    row.CloseElement();
                }));
                builder.AddAttribute(522, "Card", (RenderFragment<SevkEmriDetay>)(item => card =>
                {
                    // The card form of a scanned line is titled with the product code. cTamam uses
                    // the same completeness test as the table row, so 4 / 4 shows green and 3 / 4
                    // shows red in both layouts.
                    bool cTamam = item.OkutulanMiktar >= item.ToplamPaketAdedi;
                    card.OpenComponent<FlipCard>(523);
                    card.AddComponentParameter(524, "Title", item.StokKodu);
                    card.AddComponentParameter(525, "Accent", "#7C5CFF");
                    card.AddAttribute(526, "Badge", (RenderFragment)(badge =>
                    {
                        badge.AddContent(527, item.OkutulanMiktar);
                        badge.AddContent(528, " / ");
                        badge.AddContent(529, item.ToplamPaketAdedi);
                    }));
                    card.AddAttribute(530, "Front", (RenderFragment)(front =>
                    {
                        front.OpenElement(531, "div");
                        front.AddAttribute(532, "class", "flip-card-name");
                        front.AddContent(533, item.StokAdi);
                        front.CloseElement();
                        front.AddMarkupContent(534, " ");
                        front.OpenElement(535, "div");
                        front.AddAttribute(536, "class", "flip-field");
                        front.OpenElement(537, "span");
                        front.AddAttribute(538, "class", "flip-field-label");
                        front.AddContent(539, Localizer.Get("Shipment Order Number"));
                        front.CloseElement();
                        front.AddMarkupContent(540, " ");
                        front.OpenElement(541, "span");
                        front.AddAttribute(542, "class", "flip-field-value");
                        front.AddContent(543, item.SevkEmriNo);
                        front.CloseElement();
                        front.CloseElement();
                        front.AddMarkupContent(544, " ");
                        front.OpenElement(545, "div");
                        front.AddAttribute(546, "class", "flip-field");
                        front.OpenElement(547, "span");
                        front.AddAttribute(548, "class", "flip-field-label");
                        front.AddContent(549, Localizer.Get("Customer Name"));
                        front.CloseElement();
                        front.AddMarkupContent(550, " ");
                        front.OpenElement(551, "span");
                        front.AddAttribute(552, "class", "flip-field-value");
                        front.AddContent(553, item.CariIsim);
                        front.CloseElement();
                        front.CloseElement();
                        front.AddMarkupContent(554, " ");
                        front.OpenElement(555, "div");
                        front.AddAttribute(556, "class", "flip-field");
                        front.OpenElement(557, "span");
                        front.AddAttribute(558, "class", "flip-field-label");
                        front.AddContent(559, Localizer.Get("Scanned Quantity"));
                        front.CloseElement();
                        front.AddMarkupContent(560, " ");
                        front.OpenElement(561, "span");
                        front.AddAttribute(562, "class", "flip-field-value " + (cTamam ? "text-success" : "text-danger"));
                        front.AddContent(563, item.OkutulanMiktar);
                        front.AddContent(564, " / ");
                        front.AddContent(565, item.ToplamPaketAdedi);
                        front.CloseElement();
                        front.CloseElement();
                    }));
                    // The back shows the line and order identifiers plus both quantities. These
                    // are the fields hidden by default on the card front, and they match the
                    // optional table columns.
                    card.AddAttribute(566, "Back", (RenderFragment)(back =>
                    {
                        back.OpenElement(567, "div");
                        back.AddAttribute(568, "class", "flip-field");
                        back.OpenElement(569, "span");
                        back.AddAttribute(570, "class", "flip-field-label");
                        back.AddContent(571, Localizer.Get("Shipment Order Line"));
                        back.CloseElement();
                        back.AddMarkupContent(572, " ");
                        back.OpenElement(573, "span");
                        back.AddAttribute(574, "class", "flip-field-value");
                        back.AddContent(575, item.SevkEmriSira);
                        back.CloseElement();
                        back.CloseElement();
                        back.AddMarkupContent(576, " ");
                        back.OpenElement(577, "div");
                        back.AddAttribute(578, "class", "flip-field");
                        back.OpenElement(579, "span");
                        back.AddAttribute(580, "class", "flip-field-label");
                        back.AddContent(581, Localizer.Get("Customer Order Number"));
                        back.CloseElement();
                        back.AddMarkupContent(582, " ");
                        back.OpenElement(583, "span");
                        back.AddAttribute(584, "class", "flip-field-value");
                        back.AddContent(585, item.SiparisNumarasi);
                        back.CloseElement();
                        back.CloseElement();
                        back.AddMarkupContent(586, " ");
                        back.OpenElement(587, "div");
                        back.AddAttribute(588, "class", "flip-field");
                        back.OpenElement(589, "span");
                        back.AddAttribute(590, "class", "flip-field-label");
                        back.AddContent(591, Localizer.Get("Order Line Number"));
                        back.CloseElement();
                        back.AddMarkupContent(592, " ");
                        back.OpenElement(593, "span");
                        back.AddAttribute(594, "class", "flip-field-value");
                        back.AddContent(595, item.SiparisSira);
                        back.CloseElement();
                        back.CloseElement();
                        back.AddMarkupContent(596, " ");
                        back.OpenElement(597, "div");
                        back.AddAttribute(598, "class", "flip-field");
                        back.OpenElement(599, "span");
                        back.AddAttribute(600, "class", "flip-field-label");
                        back.AddContent(601, Localizer.Get("Shipment Order Quantity"));
                        back.CloseElement();
                        back.AddMarkupContent(602, " ");
                        back.OpenElement(603, "span");
                        back.AddAttribute(604, "class", "flip-field-value");
                        back.AddContent(605, item.SevkEmriMiktar);
                        back.CloseElement();
                        back.CloseElement();
                        back.AddMarkupContent(606, " ");
                        back.OpenElement(607, "div");
                        back.AddAttribute(608, "class", "flip-field");
                        back.OpenElement(609, "span");
                        back.AddAttribute(610, "class", "flip-field-label");
                        back.AddContent(611, Localizer.Get("Total Package Quantity"));
                        back.CloseElement();
                        back.AddMarkupContent(612, " ");
                        back.OpenElement(613, "span");
                        back.AddAttribute(614, "class", "flip-field-value");
                        back.AddContent(615, item.ToplamPaketAdedi);
                        back.CloseElement();
                        back.CloseElement();
                    }));
                    card.AddAttribute(616, "Actions", (RenderFragment)(actions =>
                    {
                        // Card actions repeat the row's Detail and Remove buttons, with the same
                        // handlers and the same line object.
                        actions.OpenElement(617, "button");
                        actions.AddAttribute(618, "class", "btn btn-outline-primary btn-sm");
                        actions.AddAttribute(619, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DetailButtonClicked(item)));
                        actions.AddContent(620, Localizer.Get("Detail"));
                        actions.CloseElement();
                        actions.AddMarkupContent(621, " ");
                        actions.OpenElement(622, "button");
                        actions.AddAttribute(623, "class", "btn btn-danger btn-sm");
                        actions.AddAttribute(624, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveButtonClicked(item)));
                        actions.AddContent(625, Localizer.Get("Remove"));
                        actions.CloseElement();
                    }));
                    card.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Notes and save actions
            if (sevkEmriDetaylari.Any())
            {
                // The notes and save actions share the Any() condition of the scanning block, so
                // they appear and vanish together with it.
                builder.OpenElement(626, "div");
                builder.AddAttribute(627, "class", "container mt-3 mb-5");
                builder.OpenElement(628, "div");
                builder.AddAttribute(629, "class", "col-12");
                builder.OpenElement(630, "div");
                builder.AddAttribute(631, "class", "row justify-content-end");
                builder.OpenElement(632, "div");
                builder.AddAttribute(633, "class", "col-md-5");
                builder.OpenElement(634, "label");
                builder.AddAttribute(635, "class", "form-label text-muted small fw-semibold");
                builder.AddAttribute(636, "style", "text-transform:uppercase;letter-spacing:.04em;");
                builder.AddContent(637, Localizer.Get("Notes"));
                builder.CloseElement();
                builder.AddMarkupContent(638, " ");
                builder.OpenElement(639, "textarea");
                builder.AddAttribute(640, "class", "form-control form-control-sm");
                builder.AddAttribute(641, "rows", "2");
                builder.AddAttribute(642, "placeholder", Localizer.Get("Notes..."));
                // The notes textarea binds through onchange, so notlar updates when the change is
                // committed, for example when the field loses focus. It does not update on every
                // keystroke, as the barcode input does.
                builder.AddAttribute(643, "value", BindConverter.FormatValue(notlar));
                builder.AddAttribute(644, "onchange", EventCallback.Factory.CreateBinder(this, value => notlar = value, notlar));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(645, " ");
                builder.OpenElement(646, "div");
                builder.AddAttribute(647, "class", "row justify-content-end mt-2");
                builder.OpenElement(648, "div");
                builder.AddAttribute(649, "class", "col-auto d-flex flex-wrap align-items-center gap-2");
                // The draft code badge appears only once tmpCode is non-null. The device badge is
                // added only when tmpOrigin is Local, the same test the draft list uses.
                if (tmpCode != null)
                {
                    builder.OpenElement(650, "span");
                    builder.AddAttribute(651, "class", "badge bg-secondary");
                    builder.AddContent(652, tmpCode);
                    builder.CloseElement();
                    if (tmpOrigin == TmpOrigin.Local)
                    {
                        builder.OpenElement(653, "span");
                        builder.AddAttribute(654, "class", "badge bg-warning text-dark");
                        builder.AddContent(655, Localizer.Get("On this device"));
                        builder.CloseElement();
                    }
                }
                builder.OpenComponent<WriteButton>(656);
                builder.AddComponentParameter(657, "Class", "btn btn-outline-secondary");
                // Disabled is passed as savingDraft. The label fragment, re-run on each render of
                // this page, adds a spinner before the save icon for as long as the flag stays
                // true.
                builder.AddComponentParameter(658, "Disabled", savingDraft);
                builder.AddComponentParameter(659, "OnClick", EventCallback.Factory.Create(this, SaveDraftAsync));
                builder.AddAttribute(660, "ChildContent", (RenderFragment)(content =>
                {
                    if (savingDraft)
                    {
                        content.AddMarkupContent(661, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
                    }
                    content.AddMarkupContent(662, "<i class=\"bi bi-save\"></i> ");
                    content.AddContent(663, Localizer.Get("Save as draft"));
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(664, " ");
                builder.OpenElement(665, "button");
                builder.AddAttribute(666, "type", "button");
                builder.AddAttribute(667, "class", "btn btn-outline-secondary");
                // Load drafts is a plain button that calls OpenDraftListAsync. The draft panel
                // above renders from showDraftList, draftListLoading and draftList.
                builder.AddAttribute(668, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenDraftListAsync));
                builder.AddMarkupContent(669, "<i class=\"bi bi-clock-history\"></i> ");
                builder.AddContent(670, Localizer.Get("Load drafts"));
                builder.CloseElement();
                builder.AddMarkupContent(671, " ");
                builder.OpenComponent<WriteButton>(672);
                builder.AddComponentParameter(673, "Class", "btn btn-success");
                // Save calls ShowInsertConfirmation. The save confirmation dialog further down,
                // drawn while insertConfirmation is true, carries the Yes and No buttons.
                builder.AddComponentParameter(674, "OnClick", EventCallback.Factory.Create(this, ShowInsertConfirmation));
                builder.AddAttribute(675, "ChildContent", (RenderFragment)(content => content.AddContent(676, Localizer.Get("Save"))));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Package detail of a scanned line
            if (selectedSevkEmriDetay != null)
            {
                builder.OpenElement(677, "div");
                // Bootstrap's modal, show and d-block classes make the dialog visible without
                // Bootstrap's script. It exists in the DOM only while selectedSevkEmriDetay is
                // non-null, and both the header close and the footer Close call CloseModal.
                builder.AddAttribute(678, "class", "modal show d-block");
                builder.AddAttribute(679, "tabindex", "-1");
                builder.OpenElement(680, "div");
                builder.AddAttribute(681, "class", "modal-dialog");
                builder.OpenElement(682, "div");
                builder.AddAttribute(683, "class", "modal-content border-success");
                builder.OpenElement(684, "div");
                builder.AddAttribute(685, "class", "modal-header bg-success text-white");
                builder.OpenElement(686, "h5");
                builder.AddAttribute(687, "class", "modal-title");
                // The dialog title is the product name of the selected line.
                builder.AddContent(688, selectedSevkEmriDetay.StokAdi);
                builder.CloseElement();
                builder.AddMarkupContent(689, " ");
                builder.OpenElement(690, "button");
                builder.AddAttribute(691, "type", "button");
                builder.AddAttribute(692, "class", "btn-close");
                builder.AddAttribute(693, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModal));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(694, " ");
                builder.OpenElement(695, "div");
                builder.AddAttribute(696, "class", "modal-body");
                builder.OpenElement(697, "div");
                builder.AddAttribute(698, "class", "row g-2 mb-3");

                // Four col-3 tiles fill the twelve-column row. They show scanned over total
                // packages, net weight, gross weight and CBM for the selected line, with the same
                // N2 and N3 formatting as the order list.
                builder.OpenElement(699, "div");
                builder.AddAttribute(700, "class", "col-3");
                builder.OpenElement(701, "div");
                builder.AddAttribute(702, "class", "rounded p-2 text-center");
                builder.AddAttribute(703, "style", "background:#e8f5e9;");
                builder.OpenElement(704, "div");
                builder.AddAttribute(705, "class", "text-muted");
                builder.AddAttribute(706, "style", "font-size:0.68rem; text-transform:uppercase;");
                builder.AddContent(707, Localizer.Get("Scanned Quantity"));
                builder.CloseElement();
                builder.AddMarkupContent(708, " ");
                builder.OpenElement(709, "div");
                builder.AddAttribute(710, "class", "fw-bold");
                builder.AddAttribute(711, "style", "font-size:0.95rem;");
                // Scanned over total packages, for example 2 / 5, with the total part in muted
                // text.
                builder.AddContent(712, selectedSevkEmriDetay.OkutulanMiktar);
                builder.AddContent(713, " ");
                builder.OpenElement(714, "span");
                builder.AddAttribute(715, "class", "text-muted");
                builder.AddContent(716, "/ ");
                builder.AddContent(717, selectedSevkEmriDetay.ToplamPaketAdedi);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(718, " ");

                builder.OpenElement(719, "div");
                builder.AddAttribute(720, "class", "col-3");
                builder.OpenElement(721, "div");
                builder.AddAttribute(722, "class", "rounded p-2 text-center");
                builder.AddAttribute(723, "style", "background:#e3f2fd;");
                builder.OpenElement(724, "div");
                builder.AddAttribute(725, "class", "text-muted");
                builder.AddAttribute(726, "style", "font-size:0.68rem; text-transform:uppercase;");
                builder.AddContent(727, Localizer.Get("Net Weight"));
                builder.CloseElement();
                builder.AddMarkupContent(728, " ");
                builder.OpenElement(729, "div");
                builder.AddAttribute(730, "class", "fw-bold");
                builder.AddAttribute(731, "style", "font-size:0.9rem;");
                builder.AddContent(732, selectedSevkEmriDetay.NetWeight.ToString("N2"));
                builder.AddContent(733, " kg");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(734, " ");

                builder.OpenElement(735, "div");
                builder.AddAttribute(736, "class", "col-3");
                builder.OpenElement(737, "div");
                builder.AddAttribute(738, "class", "rounded p-2 text-center");
                builder.AddAttribute(739, "style", "background:#fff3e0;");
                builder.OpenElement(740, "div");
                builder.AddAttribute(741, "class", "text-muted");
                builder.AddAttribute(742, "style", "font-size:0.68rem; text-transform:uppercase;");
                builder.AddContent(743, Localizer.Get("Gross Weight"));
                builder.CloseElement();
                builder.AddMarkupContent(744, " ");
                builder.OpenElement(745, "div");
                builder.AddAttribute(746, "class", "fw-bold");
                builder.AddAttribute(747, "style", "font-size:0.9rem;");
                builder.AddContent(748, selectedSevkEmriDetay.GrossWeight.ToString("N2"));
                builder.AddContent(749, " kg");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(750, " ");

                builder.OpenElement(751, "div");
                builder.AddAttribute(752, "class", "col-3");
                builder.OpenElement(753, "div");
                builder.AddAttribute(754, "class", "rounded p-2 text-center");
                builder.AddAttribute(755, "style", "background:#f3e5f5;");
                builder.AddMarkupContent(756, "<div class=\"text-muted\" style=\"font-size:0.68rem; text-transform:uppercase;\">CBM</div> ");
                builder.OpenElement(757, "div");
                builder.AddAttribute(758, "class", "fw-bold");
                builder.AddAttribute(759, "style", "font-size:0.9rem;");
                builder.AddContent(760, selectedSevkEmriDetay.CBM.ToString("N3"));
                builder.AddMarkupContent(761, " m³");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(762, " ");

                // Package table columns are the product line number, the package line number, the
                // scanned status, and an action column. The action column's header holds the bulk
                // Scan All / Unscan All button.
                builder.OpenElement(763, "div");
                builder.AddAttribute(764, "class", "table-responsive");
                builder.OpenElement(765, "table");
                builder.AddAttribute(766, "class", "table");
                builder.OpenElement(767, "thead");
                builder.OpenElement(768, "tr");
                builder.OpenElement(769, "th");
                builder.AddAttribute(770, "scope", "col");
                builder.AddAttribute(771, "style", "max-width:70px");
                builder.AddContent(772, Localizer.Get("Product Line No"));
                builder.CloseElement();
                builder.AddMarkupContent(773, " ");
                builder.OpenElement(774, "th");
                builder.AddAttribute(775, "scope", "col");
                builder.AddAttribute(776, "style", "max-width:70px");
                builder.AddContent(777, Localizer.Get("Package Line No"));
                builder.CloseElement();
                builder.AddMarkupContent(778, " ");
                builder.OpenElement(779, "th");
                builder.AddAttribute(780, "scope", "col");
                builder.AddAttribute(781, "style", "max-width:70px");
                builder.AddContent(782, Localizer.Get("Is Scanned"));
                builder.CloseElement();
                builder.AddMarkupContent(783, " ");
                builder.OpenElement(784, "th");
                builder.AddAttribute(785, "scope", "col");
                builder.AddAttribute(786, "style", "max-width:80px");
                // The header button switches between Unscan All and Scan All according to
                // AllPackagesScanned. Both call ToggleAllPackagesAsync and are disabled while
                // bulkPackageBusy is true. The different sequence numbers make the renderer
                // replace one component with the other rather than update it in place.
                if (AllPackagesScanned(selectedSevkEmriDetay))
                {
                    builder.OpenComponent<WriteButton>(787);
                    builder.AddComponentParameter(788, "Class", "btn btn-sm btn-danger");
                    builder.AddComponentParameter(789, "Disabled", bulkPackageBusy);
                    // The lambda reads the selectedSevkEmriDetay field when it is clicked, not the
                    // value seen during this render. The same holds for the per-package buttons
                    // below.
                    builder.AddComponentParameter(790, "OnClick", EventCallback.Factory.Create(this, () => ToggleAllPackagesAsync(selectedSevkEmriDetay)));
                    builder.AddAttribute(791, "ChildContent", (RenderFragment)(content => content.AddContent(792, Localizer.Get("Unscan All"))));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<WriteButton>(793);
                    builder.AddComponentParameter(794, "Class", "btn btn-sm btn-success");
                    builder.AddComponentParameter(795, "Disabled", bulkPackageBusy);
                    builder.AddComponentParameter(796, "OnClick", EventCallback.Factory.Create(this, () => ToggleAllPackagesAsync(selectedSevkEmriDetay)));
                    builder.AddAttribute(797, "ChildContent", (RenderFragment)(content => content.AddContent(798, Localizer.Get("Scan All"))));
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(799, " ");
                builder.OpenElement(800, "tbody");
                // One row per package of the selected line. A scanned package shows a green check
                // mark and an unscanned one a red cross, and each row has a button to remove a
                // scanned package or add an unscanned one. paket is captured per iteration, so
                // each button acts on its own package.
                foreach (var paket in selectedSevkEmriDetay.PaketListesi)
                {
                    string statusClass = paket.OkutulduMu ? "text-success" : "text-danger";
                    string statusIcon = paket.OkutulduMu ? "✔" : "✖";
                    builder.OpenElement(801, "tr");
                    builder.OpenElement(802, "td");
                    builder.AddAttribute(803, "style", "max-width:70px");
                    // UrunMiktarSirasi and PaketSirasi are written without formatting, and the
                    // status cell's colour class and icon are both chosen from OkutulduMu.
                    builder.AddContent(804, paket.UrunMiktarSirasi);
                    builder.CloseElement();
                    builder.AddMarkupContent(805, " ");
                    builder.OpenElement(806, "td");
                    builder.AddAttribute(807, "style", "max-width:70px");
                    builder.AddContent(808, paket.PaketSirasi);
                    builder.CloseElement();
                    builder.AddMarkupContent(809, " ");
                    builder.OpenElement(810, "td");
                    builder.AddAttribute(811, "style", "max-width:70px");
                    builder.AddAttribute(812, "class", statusClass);
                    builder.AddContent(813, statusIcon);
                    builder.CloseElement();
                    builder.AddMarkupContent(814, " ");
                    builder.OpenElement(815, "td");
                    builder.AddAttribute(816, "style", "max-width:80px");
                    // Remove and Add use different sequence numbers. When a package changes state,
                    // its button is swapped for a new component instead of the old one being
                    // updated.
                    if (paket.OkutulduMu)
                    {
                        builder.OpenComponent<WriteButton>(817);
                        builder.AddComponentParameter(818, "Class", "btn btn-sm btn-danger");
                        builder.AddComponentParameter(819, "OnClick", EventCallback.Factory.Create(this, () => ManualRemovePackageAsync(selectedSevkEmriDetay, paket)));
                        builder.AddAttribute(820, "ChildContent", (RenderFragment)(content => content.AddContent(821, Localizer.Get("Remove"))));
                        builder.CloseComponent();
                    }
                    else
                    {
                        builder.OpenComponent<WriteButton>(822);
                        builder.AddComponentParameter(823, "Class", "btn btn-sm btn-success");
                        builder.AddComponentParameter(824, "OnClick", EventCallback.Factory.Create(this, () => ManualAddPackageAsync(selectedSevkEmriDetay, paket)));
                        builder.AddAttribute(825, "ChildContent", (RenderFragment)(content => content.AddContent(826, Localizer.Get("Add"))));
                        builder.CloseComponent();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(827, " ");
                builder.OpenElement(828, "div");
                builder.AddAttribute(829, "class", "modal-footer");
                builder.OpenElement(830, "button");
                builder.AddAttribute(831, "type", "button");
                builder.AddAttribute(832, "class", "btn btn-secondary");
                // The footer Close calls the same CloseModal as the header close button.
                builder.AddAttribute(833, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModal));
                builder.AddContent(834, Localizer.Get("Close"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Lines of a shipment order
            if (selectedSevkEmri != null)
            {
                // The order-lines dialog opened by Detail in the order list. It uses the
                // custom-modal classes instead of Bootstrap's modal, and its title joins the order
                // number and the customer name with a spaced hyphen.
                builder.OpenElement(835, "div");
                builder.AddAttribute(836, "class", "custom-modal-overlay");
                builder.OpenElement(837, "div");
                builder.AddAttribute(838, "class", "custom-modal");
                builder.OpenElement(839, "div");
                builder.AddAttribute(840, "class", "custom-modal-header");
                builder.OpenElement(841, "h5");
                builder.AddContent(842, selectedSevkEmri.SevkEmriNo);
                builder.AddContent(843, " - ");
                builder.AddContent(844, selectedSevkEmri.CariIsim);
                builder.CloseElement();
                builder.AddMarkupContent(845, " ");
                builder.OpenElement(846, "button");
                builder.AddAttribute(847, "type", "button");
                builder.AddAttribute(848, "class", "btn-close");
                // Both the header close and the footer Close call CloseMasterModal.
                builder.AddAttribute(849, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMasterModal));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(850, " ");
                builder.OpenElement(851, "div");
                builder.AddAttribute(852, "class", "custom-modal-body");
                builder.OpenElement(853, "div");
                builder.AddAttribute(854, "class", "row");
                builder.AddAttribute(855, "style", "width:auto; max-width:none;");
                builder.OpenElement(856, "div");
                builder.AddAttribute(857, "class", "table-responsive table-scroll-main");
                builder.AddAttribute(858, "id", "table-scroll-main");
                builder.OpenElement(859, "table");
                builder.AddAttribute(860, "class", "table");
                // The table keeps a minimum width of 1000px inside a table-responsive wrapper, so
                // its ten columns scroll sideways on narrow screens instead of being squeezed.
                builder.AddAttribute(861, "style", "min-width:1000px; width:auto; table-layout:auto; max-width:none;");
                builder.OpenElement(862, "thead");
                builder.OpenElement(863, "tr");
                builder.OpenElement(864, "th");
                builder.AddAttribute(865, "scope", "col");
                builder.AddAttribute(866, "style", "min-width:160px;");
                builder.AddContent(867, Localizer.Get("Shipment Order Number"));
                builder.CloseElement();
                builder.AddMarkupContent(868, " ");
                builder.OpenElement(869, "th");
                builder.AddAttribute(870, "scope", "col");
                builder.AddAttribute(871, "style", "max-width:60px;");
                builder.AddContent(872, Localizer.Get("Shipment Order Line"));
                builder.CloseElement();
                builder.AddMarkupContent(873, " ");
                builder.OpenElement(874, "th");
                builder.AddAttribute(875, "scope", "col");
                builder.AddAttribute(876, "style", "min-width:160px;");
                builder.AddContent(877, Localizer.Get("Customer Order Number"));
                builder.CloseElement();
                builder.AddMarkupContent(878, " ");
                builder.OpenElement(879, "th");
                builder.AddAttribute(880, "scope", "col");
                builder.AddAttribute(881, "style", "max-width:60px");
                builder.AddContent(882, Localizer.Get("Order Line Number"));
                builder.CloseElement();
                builder.AddMarkupContent(883, " ");
                builder.OpenElement(884, "th");
                builder.AddAttribute(885, "scope", "col");
                builder.AddAttribute(886, "style", "min-width:100px;");
                builder.AddContent(887, Localizer.Get("Customer"));
                builder.CloseElement();
                builder.AddMarkupContent(888, " ");
                builder.OpenElement(889, "th");
                builder.AddAttribute(890, "scope", "col");
                builder.AddAttribute(891, "style", "min-width:100px;");
                builder.AddContent(892, Localizer.Get("Branch"));
                builder.CloseElement();
                builder.AddMarkupContent(893, " ");
                builder.OpenElement(894, "th");
                builder.AddAttribute(895, "scope", "col");
                builder.AddAttribute(896, "style", "min-width:160px;");
                builder.AddContent(897, Localizer.Get("Product Code"));
                builder.CloseElement();
                builder.AddMarkupContent(898, " ");
                builder.OpenElement(899, "th");
                builder.AddAttribute(900, "scope", "col");
                builder.AddAttribute(901, "style", "min-width:100px;");
                builder.AddContent(902, Localizer.Get("Product Name"));
                builder.CloseElement();
                builder.AddMarkupContent(903, " ");
                builder.OpenElement(904, "th");
                builder.AddAttribute(905, "scope", "col");
                builder.AddAttribute(906, "style", "max-width:70px");
                builder.AddContent(907, Localizer.Get("Shipment Ready Quantity"));
                builder.CloseElement();
                builder.AddMarkupContent(908, " ");
                builder.OpenElement(909, "th");
                builder.AddAttribute(910, "scope", "col");
                builder.AddAttribute(911, "style", "max-width:70px");
                builder.AddContent(912, Localizer.Get("Total Package Quantity"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(913, " ");
                builder.OpenElement(914, "tbody");
                // Ten cells per line, in the same order as the ten headers above. This table reads
                // Sube where the order list reads SubeAdi, and it applies no em-dash fallback to
                // empty values.
                foreach (var detay in selectedSevkEmriDetayCollection)
                {
                    builder.OpenElement(915, "tr");
                    builder.OpenElement(916, "td");
                    builder.AddContent(917, detay.SevkEmriNo);
                    builder.CloseElement();
                    builder.AddMarkupContent(918, " ");
                    builder.OpenElement(919, "td");
                    builder.AddContent(920, detay.SevkEmriSira);
                    builder.CloseElement();
                    builder.AddMarkupContent(921, " ");
                    builder.OpenElement(922, "td");
                    builder.AddContent(923, detay.SiparisNumarasi);
                    builder.CloseElement();
                    builder.AddMarkupContent(924, " ");
                    builder.OpenElement(925, "td");
                    builder.AddContent(926, detay.SiparisSira);
                    builder.CloseElement();
                    builder.AddMarkupContent(927, " ");
                    builder.OpenElement(928, "td");
                    builder.AddContent(929, detay.CariIsim);
                    builder.CloseElement();
                    builder.AddMarkupContent(930, " ");
                    builder.OpenElement(931, "td");
                    builder.AddContent(932, detay.Sube);
                    builder.CloseElement();
                    builder.AddMarkupContent(933, " ");
                    builder.OpenElement(934, "td");
                    builder.AddContent(935, detay.StokKodu);
                    builder.CloseElement();
                    builder.AddMarkupContent(936, " ");
                    builder.OpenElement(937, "td");
                    builder.AddContent(938, detay.StokAdi);
                    builder.CloseElement();
                    builder.AddMarkupContent(939, " ");
                    builder.OpenElement(940, "td");
                    builder.AddAttribute(941, "style", "max-width:70px");
                    builder.AddContent(942, detay.SevkEmriMiktar);
                    builder.CloseElement();
                    builder.AddMarkupContent(943, " ");
                    builder.OpenElement(944, "td");
                    builder.AddAttribute(945, "style", "max-width:70px");
                    builder.AddContent(946, detay.ToplamPaketAdedi);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(947, " ");
                builder.OpenElement(948, "div");
                builder.AddAttribute(949, "class", "modal-footer");
                builder.OpenElement(950, "button");
                builder.AddAttribute(951, "type", "button");
                builder.AddAttribute(952, "class", "btn btn-secondary");
                builder.AddAttribute(953, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMasterModal));
                builder.AddContent(954, Localizer.Get("Close"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Delete confirmation
            if (deleteConfirmation)
            {
                // The delete confirmation is drawn while deleteConfirmation is true. The header
                // close and No both call DeleteConfirmationNo, and only Yes, a WriteButton, calls
                // DeleteConfirmationYes.
                builder.OpenElement(955, "div");
                builder.AddAttribute(956, "class", "modal show d-block");
                builder.AddAttribute(957, "tabindex", "-1");
                builder.OpenElement(958, "div");
                builder.AddAttribute(959, "class", "modal-dialog");
                builder.OpenElement(960, "div");
                builder.AddAttribute(961, "class", "modal-content border-warning");
                builder.OpenElement(962, "div");
                // The header uses bg-danger with dark text, which sets deletion apart from the
                // warning-coloured save and force-load dialogs.
                builder.AddAttribute(963, "class", "modal-header bg-danger text-dark");
                builder.OpenElement(964, "h5");
                builder.AddAttribute(965, "class", "modal-title");
                builder.AddContent(966, Localizer.Get("Continue?"));
                builder.CloseElement();
                builder.AddMarkupContent(967, " ");
                builder.OpenElement(968, "button");
                builder.AddAttribute(969, "type", "button");
                builder.AddAttribute(970, "class", "btn-close");
                builder.AddAttribute(971, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteConfirmationNo));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(972, " ");
                builder.OpenElement(973, "div");
                builder.AddAttribute(974, "class", "modal-body");
                builder.OpenElement(975, "p");
                builder.AddContent(976, Localizer.Get("Do you confirm deletion?"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(977, " ");
                builder.OpenElement(978, "div");
                builder.AddAttribute(979, "class", "modal-footer");
                builder.OpenComponent<WriteButton>(980);
                builder.AddComponentParameter(981, "Class", "btn btn-primary");
                builder.AddComponentParameter(982, "OnClick", EventCallback.Factory.Create(this, DeleteConfirmationYes));
                builder.AddAttribute(983, "ChildContent", (RenderFragment)(content => content.AddContent(984, Localizer.Get("Yes"))));
                builder.CloseComponent();
                builder.AddMarkupContent(985, " ");
                builder.OpenElement(986, "button");
                builder.AddAttribute(987, "class", "btn btn-secondary");
                builder.AddAttribute(988, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteConfirmationNo));
                builder.AddContent(989, Localizer.Get("No"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Save confirmation
            if (insertConfirmation)
            {
                // The save confirmation uses the same layout as the delete dialog, with a warning
                // header. Close and No call InsertConfirmationNo, and Yes calls
                // InsertConfirmationYes.
                builder.OpenElement(990, "div");
                builder.AddAttribute(991, "class", "modal show d-block");
                builder.AddAttribute(992, "tabindex", "-1");
                builder.OpenElement(993, "div");
                builder.AddAttribute(994, "class", "modal-dialog");
                builder.OpenElement(995, "div");
                builder.AddAttribute(996, "class", "modal-content border-warning");
                builder.OpenElement(997, "div");
                builder.AddAttribute(998, "class", "modal-header bg-warning text-dark");
                builder.OpenElement(999, "h5");
                builder.AddAttribute(1000, "class", "modal-title");
                builder.AddContent(1001, Localizer.Get("Continue?"));
                builder.CloseElement();
                builder.AddMarkupContent(1002, " ");
                builder.OpenElement(1003, "button");
                builder.AddAttribute(1004, "type", "button");
                builder.AddAttribute(1005, "class", "btn-close");
                builder.AddAttribute(1006, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, InsertConfirmationNo));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(1007, " ");
                builder.OpenElement(1008, "div");
                builder.AddAttribute(1009, "class", "modal-body");
                builder.OpenElement(1010, "p");
                builder.AddContent(1011, Localizer.Get("Do you confirm the record process?"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(1012, " ");
                builder.OpenElement(1013, "div");
                builder.AddAttribute(1014, "class", "modal-footer");
                builder.OpenComponent<WriteButton>(1015);
                builder.AddComponentParameter(1016, "Class", "btn btn-primary");
                builder.AddComponentParameter(1017, "OnClick", EventCallback.Factory.Create(this, InsertConfirmationYes));
                builder.AddAttribute(1018, "ChildContent", (RenderFragment)(content => content.AddContent(1019, Localizer.Get("Yes"))));
                builder.CloseComponent();
                builder.AddMarkupContent(1020, " ");
                builder.OpenElement(1021, "button");
                builder.AddAttribute(1022, "class", "btn btn-secondary");
                builder.AddAttribute(1023, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, InsertConfirmationNo));
                builder.AddContent(1024, Localizer.Get("No"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // "All packages loaded" confirmation
            if (showForceLoadConfirmation)
            {
                // Confirmation for an order whose packages, as the text says, are all loaded
                // already. It is shown while showForceLoadConfirmation is true. The inline rgba
                // background dims the page, since no separate backdrop element is drawn.
                // forceLoadSevkEmriNo names the order below the question.
                builder.OpenElement(1025, "div");
                builder.AddAttribute(1026, "class", "modal show d-block");
                builder.AddAttribute(1027, "tabindex", "-1");
                builder.AddAttribute(1028, "style", "background-color:rgba(0,0,0,0.5);");
                builder.OpenElement(1029, "div");
                builder.AddAttribute(1030, "class", "modal-dialog");
                builder.OpenElement(1031, "div");
                builder.AddAttribute(1032, "class", "modal-content border-warning");
                builder.OpenElement(1033, "div");
                builder.AddAttribute(1034, "class", "modal-header bg-warning text-dark");
                builder.OpenElement(1035, "h5");
                builder.AddAttribute(1036, "class", "modal-title");
                builder.AddContent(1037, Localizer.Get("Continue?"));
                builder.CloseElement();
                builder.AddMarkupContent(1038, " ");
                builder.OpenElement(1039, "button");
                builder.AddAttribute(1040, "type", "button");
                builder.AddAttribute(1041, "class", "btn-close");
                builder.AddAttribute(1042, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ForceLoadNo));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(1043, " ");
                builder.OpenElement(1044, "div");
                builder.AddAttribute(1045, "class", "modal-body");
                builder.OpenElement(1046, "p");
                builder.AddContent(1047, Localizer.Get("All packages loaded. Load anyway?"));
                builder.CloseElement();
                builder.AddMarkupContent(1048, " ");
                builder.OpenElement(1049, "p");
                builder.AddAttribute(1050, "class", "text-muted small");
                builder.AddContent(1051, forceLoadSevkEmriNo);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(1052, " ");
                builder.OpenElement(1053, "div");
                builder.AddAttribute(1054, "class", "modal-footer");
                builder.OpenComponent<WriteButton>(1055);
                builder.AddComponentParameter(1056, "Class", "btn btn-primary");
                // Yes calls ForceLoadYes, and No and the header close call ForceLoadNo. Detail
                // calls ForceLoadShowDetail, which leads to the summary drawn next.
                builder.AddComponentParameter(1057, "OnClick", EventCallback.Factory.Create(this, ForceLoadYes));
                builder.AddAttribute(1058, "ChildContent", (RenderFragment)(content => content.AddContent(1059, Localizer.Get("Yes"))));
                builder.CloseComponent();
                builder.AddMarkupContent(1060, " ");
                builder.OpenElement(1061, "button");
                builder.AddAttribute(1062, "class", "btn btn-secondary");
                builder.AddAttribute(1063, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ForceLoadNo));
                builder.AddContent(1064, Localizer.Get("No"));
                builder.CloseElement();
                builder.AddMarkupContent(1065, " ");
                builder.OpenElement(1066, "button");
                builder.AddAttribute(1067, "class", "btn btn-info text-white");
                builder.AddAttribute(1068, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ForceLoadShowDetail));
                builder.AddContent(1069, Localizer.Get("Detail"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Previously loaded packages
            if (showForceLoadDetail)
            {
                // Summary of previously loaded packages for forceLoadSevkEmriNo, drawn while
                // showForceLoadDetail is true. It follows the confirmation in the DOM and uses a
                // darker overlay. Both its close buttons call ForceLoadCloseDetail.
                builder.OpenElement(1070, "div");
                builder.AddAttribute(1071, "class", "modal show d-block");
                builder.AddAttribute(1072, "tabindex", "-1");
                builder.AddAttribute(1073, "style", "background-color:rgba(0,0,0,0.6);");
                builder.OpenElement(1074, "div");
                builder.AddAttribute(1075, "class", "modal-dialog modal-lg");
                builder.OpenElement(1076, "div");
                builder.AddAttribute(1077, "class", "modal-content");
                builder.OpenElement(1078, "div");
                builder.AddAttribute(1079, "class", "modal-header bg-info text-white");
                builder.OpenElement(1080, "h5");
                builder.AddAttribute(1081, "class", "modal-title");
                builder.AddContent(1082, Localizer.Get("Loading Detail"));
                builder.AddMarkupContent(1083, " — ");
                builder.AddContent(1084, forceLoadSevkEmriNo);
                builder.CloseElement();
                builder.AddMarkupContent(1085, " ");
                builder.OpenElement(1086, "button");
                builder.AddAttribute(1087, "type", "button");
                builder.AddAttribute(1088, "class", "btn-close btn-close-white");
                builder.AddAttribute(1089, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ForceLoadCloseDetail));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(1090, " ");
                builder.OpenElement(1091, "div");
                builder.AddAttribute(1092, "class", "modal-body");
                builder.OpenElement(1093, "table");
                builder.AddAttribute(1094, "class", "table table-sm");
                builder.OpenElement(1095, "thead");
                builder.OpenElement(1096, "tr");
                builder.OpenElement(1097, "th");
                builder.AddContent(1098, Localizer.Get("Customer Order Number"));
                builder.CloseElement();
                builder.AddMarkupContent(1099, " ");
                builder.OpenElement(1100, "th");
                builder.AddContent(1101, Localizer.Get("Order Line Number"));
                builder.CloseElement();
                builder.AddMarkupContent(1102, " ");
                builder.OpenElement(1103, "th");
                builder.AddContent(1104, Localizer.Get("Product Name"));
                builder.CloseElement();
                builder.AddMarkupContent(1105, " ");
                builder.OpenElement(1106, "th");
                builder.AddContent(1107, Localizer.Get("Previously Loaded Pkg Count"));
                builder.CloseElement();
                builder.AddMarkupContent(1108, " ");
                builder.OpenElement(1109, "th");
                builder.AddContent(1110, Localizer.Get("Total Package Quantity"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(1111, " ");
                builder.OpenElement(1112, "tbody");
                // forceLoadSummary rows are tuples whose items are not in display order: Item2 is
                // the order number, Item3 the line number, Item1 the product name, Item4 the
                // previously loaded count (in bold warning colour), and Item5 the package total.
                // Reordering the columns means reordering these Item references, not the tuple.
                foreach (var summaryRow in forceLoadSummary)
                {
                    builder.OpenElement(1113, "tr");
                    builder.OpenElement(1114, "td");
                    builder.AddContent(1115, summaryRow.Item2);
                    builder.CloseElement();
                    builder.AddMarkupContent(1116, " ");
                    builder.OpenElement(1117, "td");
                    builder.AddContent(1118, summaryRow.Item3);
                    builder.CloseElement();
                    builder.AddMarkupContent(1119, " ");
                    builder.OpenElement(1120, "td");
                    builder.AddContent(1121, summaryRow.Item1);
                    builder.CloseElement();
                    builder.AddMarkupContent(1122, " ");
                    builder.OpenElement(1123, "td");
                    builder.AddAttribute(1124, "class", "text-warning fw-bold");
                    builder.AddContent(1125, summaryRow.Item4);
                    builder.CloseElement();
                    builder.AddMarkupContent(1126, " ");
                    builder.OpenElement(1127, "td");
                    builder.AddContent(1128, summaryRow.Item5);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(1129, " ");
                builder.OpenElement(1130, "div");
                builder.AddAttribute(1131, "class", "modal-footer");
                builder.OpenElement(1132, "button");
                builder.AddAttribute(1133, "class", "btn btn-secondary");
                builder.AddAttribute(1134, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ForceLoadCloseDetail));
                builder.AddContent(1135, Localizer.Get("Close"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Column visibility of the scanned lines
            if (showOHideColumns)
            {
                // Column-visibility dialog. Each checkbox writes its OShow flag as soon as it
                // changes, so the scanned-line table follows on the next render. Save Selection
                // separately calls SaveOColumnPreferencesAsync, and the close button only clears
                // showOHideColumns.
                builder.OpenElement(1136, "div");
                builder.AddAttribute(1137, "class", "modal show d-block");
                builder.AddAttribute(1138, "tabindex", "-1");
                builder.AddAttribute(1139, "style", "background-color:rgba(0,0,0,0.5);");
                builder.OpenElement(1140, "div");
                builder.AddAttribute(1141, "class", "modal-dialog");
                builder.OpenElement(1142, "div");
                builder.AddAttribute(1143, "class", "modal-content");
                builder.OpenElement(1144, "div");
                builder.AddAttribute(1145, "class", "modal-header");
                builder.OpenElement(1146, "h5");
                builder.AddAttribute(1147, "class", "modal-title");
                builder.AddContent(1148, Localizer.Get("Change Visibility"));
                builder.CloseElement();
                builder.AddMarkupContent(1149, " ");
                builder.OpenElement(1150, "button");
                builder.AddAttribute(1151, "type", "button");
                builder.AddAttribute(1152, "class", "btn-close");
                builder.AddAttribute(1153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showOHideColumns = false; }));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(1154, " ");
                builder.OpenElement(1155, "div");
                builder.AddAttribute(1156, "class", "modal-body");
                builder.OpenComponent<WriteButton>(1157);
                builder.AddComponentParameter(1158, "Class", "btn btn-primary btn-sm mb-3");
                // Save Selection sits above the checkboxes. It is a WriteButton whose only handler
                // is SaveOColumnPreferencesAsync.
                builder.AddComponentParameter(1159, "OnClick", EventCallback.Factory.Create(this, SaveOColumnPreferencesAsync));
                builder.AddAttribute(1160, "ChildContent", (RenderFragment)(content => content.AddContent(1161, Localizer.Get("Save Selection"))));
                builder.CloseComponent();
                // Each checkbox call gets its own region sequence: 1163, 1176 and so on, thirteen
                // apart. These numbers only need to be distinct and increasing, because everything
                // inside a region is numbered from zero.
                AddColumnCheckbox(1163, "ocol1", OShowSevkEmriNo, value => OShowSevkEmriNo = value, Localizer.Get("Shipment Order Number"));
                AddColumnCheckbox(1176, "ocol2", OShowSevkEmriSira, value => OShowSevkEmriSira = value, Localizer.Get("Shipment Order Line"));
                AddColumnCheckbox(1189, "ocol3", OShowSiparisNumarasi, value => OShowSiparisNumarasi = value, Localizer.Get("Customer Order Number"));
                AddColumnCheckbox(1202, "ocol4", OShowSiparisSira, value => OShowSiparisSira = value, Localizer.Get("Order Line Number"));
                AddColumnCheckbox(1215, "ocol5", OShowCariIsim, value => OShowCariIsim = value, Localizer.Get("Customer Name"));
                AddColumnCheckbox(1228, "ocol6", OShowStokKodu, value => OShowStokKodu = value, Localizer.Get("Product Code"));
                AddColumnCheckbox(1241, "ocol7", OShowStokAdi, value => OShowStokAdi = value, Localizer.Get("Product Name"));
                AddColumnCheckbox(1254, "ocol8", OShowSevkEmriMiktar, value => OShowSevkEmriMiktar = value, Localizer.Get("Shipment Order Quantity"));
                AddColumnCheckbox(1267, "ocol9", OShowToplamPaketAdedi, value => OShowToplamPaketAdedi = value, Localizer.Get("Total Package Quantity"));
                AddColumnCheckbox(1280, "ocol10", OShowOkutulanMiktar, value => OShowOkutulanMiktar = value, Localizer.Get("Scanned Quantity"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Local helper that closes over builder and emits one labelled checkbox. It can be
            // called above its declaration because a local function is visible throughout its
            // method. OpenRegion starts a fresh sequence space, so the inner numbers 0 to 11 are
            // reused by every call without clashing with each other or with the outer numbers.
            void AddColumnCheckbox(int sequence, string id, bool isChecked, Action<bool> setter, string label)
            {
                builder.OpenRegion(sequence);
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "form-check");
                builder.OpenElement(2, "input");
                builder.AddAttribute(3, "class", "form-check-input");
                builder.AddAttribute(4, "type", "checkbox");
                // The id ties the label's for attribute to the input, so clicking the label
                // toggles the box. The ids ocol1 to ocol10 must therefore stay distinct.
                builder.AddAttribute(5, "id", id);
                // A boolean checked attribute renders only when true. CreateBinder converts the
                // change event's value to bool and passes it to setter.
                // SetUpdatesAttributeName("checked") marks that event as the one that updates
                // checked, so the renderer does not undo the user's click.
                builder.AddAttribute(6, "checked", BindConverter.FormatValue(isChecked));
                builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setter, isChecked));
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.OpenElement(8, "label");
                builder.AddAttribute(9, "class", "form-check-label");
                builder.AddAttribute(10, "for", id);
                // The label text arrives already localized from the caller.
                builder.AddContent(11, label);
                builder.CloseElement();
                builder.CloseElement();
                // CloseRegion must pair with the OpenRegion above. Once the region closes, the
                // outer builder treats all of it as a single frame at the region's sequence.
                builder.CloseRegion();
            }
        }
    }
}
