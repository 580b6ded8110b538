/*
 * Shows a small menu button that lets an editor pick one predicate kind from a fixed list. It then
 * gives a new model of that kind to the parent through a callback. The render tree is built by
 * hand: a MudMenu whose activator is a filled button, and whose items are generated from a static
 * table of label and factory pairs. A factory runs only when its item is clicked, so each
 * selection produces a separate instance. Both the menu and its button are disabled while CanEdit
 * is false.
 */
using Blazored.LocalStorage;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Predicates;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using System;
using System.Net.Http;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Templates
{
    public class AddPredicateButton : ComponentBase
    {
        /// <summary>
        /// The array order sets the menu order. Each label is also the key passed to the localizer.
        /// </summary>
        private static readonly (string Label, Func<PredicateModel> Create)[] PredicateOptions =
        {
            ("Add all", () => new AllModel()),
            ("Add any", () => new AnyModel()),
            ("Add not", () => new NotModel()),
            ("Add equals", () => new EqualsValueModel()),
            ("Add greater than", () => new GreaterThanValueModel()),
            ("Add lesser then", () => new LesserThanValueModel()),
            ("Add not empty", () => new NonEmptyModel()),
            ("Add email", () => new EmailModel()),
            ("Add phone", () => new PhoneModel()),
            ("Add regex", () => new RegularExpressionModel()),
            ("Add true", () => new TrueModel()),
            ("Add false", () => new FalseModel()),
        };

        /// <summary>
        /// The button caption and every menu label are looked up here, using the English text as
        /// the key.
        /// </summary>
        [Inject] private IStringLocalizer<AddPredicateButton> _localizer { get; set; }

        [Inject] private PageHistoryManager _pageHistory { get; set; }

        [Inject] private IJSRuntime _jsRuntime { get; set; }

        [Inject] private ILocalStorageService _localStorage { get; set; }
        [Inject] private ClientPreferenceManager _clientPreferenceManager { get; set; }

        [Inject] private HttpClient _httpClient { get; set; }
        [Inject] private IDialogService _dialogService { get; set; }
        [Inject] private ISnackbar _snackBar { get; set; }
        [Inject] private IAuthorizationService _authorizationService { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Inject] private IFileStorageManager _fileManager { get; set; }
        [Inject] private IMediator _mediator { get; set; }

        /// <summary>
        /// Setting this to false disables both the menu and its activator button.
        /// </summary>
        [Parameter] public bool CanEdit { get; set; }
        /// <summary>
        /// Receives the newly created model. Where it is inserted is up to the parent.
        /// </summary>
        [Parameter] public EventCallback<PredicateModel> AddPredicateClicked { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per source position, so the renderer can match frames
            // between renders.
            builder.OpenComponent<MudMenu>(0);
            builder.AddAttribute(1, "Size", Size.Small);
            builder.AddAttribute(2, "Disabled", !CanEdit);
            builder.AddAttribute(3, "ActivatorContent", (RenderFragment)(activator =>
            {
                activator.OpenComponent<MudButton>(4);
                activator.AddAttribute(5, "Size", Size.Small);
                activator.AddAttribute(6, "StartIcon", Icons.Material.Filled.Add);
                activator.AddAttribute(7, "Variant", Variant.Filled);
                activator.AddAttribute(8, "Color", Color.Primary);
                activator.AddAttribute(9, "Disabled", !CanEdit);
                activator.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
                    content.AddContent(11, _localizer["Add new predicate"].Value)));
                activator.CloseComponent();
            }));
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(menu =>
            {
                for (var i = 0; i < PredicateOptions.Length; i++)
                {
                    var option = PredicateOptions[i];
                    // Each item gets its own region numbered 13 + i. This lets the inner sequence
                    // numbers 0 to 4 repeat for every item without colliding. For example, the
                    // third option opens region 15.
                    menu.OpenRegion(13 + i);
                    if (i > 0)
                    {
                        // Whitespace is emitted between items only, never before the first one.
                        menu.AddMarkupContent(0, "\r\n        ");
                    }
                    menu.OpenComponent<MudMenuItem>(1);
                    // Option is a per-iteration local, so each item's lambda keeps its own
                    // factory. That factory is called at click time, not at render time.
                    menu.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAddPredicateClicked(option.Create())));
                    menu.AddAttribute(3, "ChildContent", (RenderFragment)(label =>
                        label.AddContent(4, _localizer[option.Label].Value)));
                    menu.CloseComponent();
                    menu.CloseRegion();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Awaits the parent's callback, passing along the model the clicked item just created.
        /// </summary>
        private async void OnAddPredicateClicked(PredicateModel addPredicate)
        {
            await AddPredicateClicked.InvokeAsync(addPredicate);
        }
    }
}
