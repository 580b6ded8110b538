/*
 * Renders a compact, clickable summary of one review. It shows a star button when neither side has
 * a score and there is no comment, one labelled button per scored side, and a comment icon whose
 * tooltip shows the comment text. Every control opens the same rating dialog through OpenModal and
 * InvokeReviewModal, seeded with the DeepCopy result of the current review. When the dialog closes
 * without cancelling, the returned review goes to the parent through ReviewChanged. Model is not
 * written here, so the display changes only when the parent passes a new Model; the cascaded
 * Permissions value decides whether the controls are enabled.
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
using Welvevex.Matchreporting.Application.Features.Reporting.Models;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Core.Enums;
using Welvevex.Matchreporting.Shared.Requests.Identity;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Welvevex.Matchreporting.Client.Shared.Reports
{
    public class RatingComponent : ComponentBase
    {
        private const string RateIcon = Icons.Material.Filled.StarOutline;
        private const string CommentIcon = Icons.Material.Filled.Comment;

        [Inject] private IStringLocalizer<RatingComponent> _localizer { get; set; }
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

        private DialogOptions _dialogOptions = new DialogOptions { MaxWidth = MaxWidth.ExtraExtraLarge };

        [Parameter] 
        public ReviewModel? Model { get; set; }
        /// <summary>
        /// A null Model yields a new empty ReviewModel on every read, so separate accesses within
        /// one render see different instances and nothing set on them is kept.
        /// </summary>
        public ReviewModel Review => Model ?? new ReviewModel();

        [Parameter]
        public MudBlazor.Size Size { get; set; } = MudBlazor.Size.Medium;

        [CascadingParameter] 
        public ReportAccessPermissions? Permissions { get; set; }
        [Parameter] 
        public EventCallback<ReviewModel> ReviewChanged { get; set; }

        /// <summary>
        /// Bound as OnClick for every control. Being async void, it returns to the caller before
        /// the dialog closes, and the dialog receives the DeepCopy result rather than Review
        /// itself.
        /// </summary>
        public async void OpenModal() => await InvokeReviewModal(Review.DeepCopy());

        /// <summary>
        /// `not` binds tighter than `and`, so Rating must match neither {HomeTeam: not null} nor
        /// {AwayTeam: not null}, and a null Rating matches neither. For example, HomeTeam null and
        /// AwayTeam Neutral gives false whatever the comment, while both sides null with a blank
        /// comment gives true.
        /// </summary>
        public bool IsNotRated => Review.Rating is not { HomeTeam: not null } and not { AwayTeam: not null }
                                  && string.IsNullOrWhiteSpace(Review.Comment);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The controls are enabled only when Permissions is cascaded and CanReview is true; a
            // missing Permissions value disables them all.
            var disabled = Permissions?.CanReview != true;

            // The sequence numbers below are fixed literals, one per source position, so Blazor's
            // diff can match frames between renders even when whole blocks are skipped. They must
            // stay unique and in increasing order.
            if (IsNotRated)
            {
                var hasRating = Review.Rating.HomeTeam.HasValue || Review.Rating.AwayTeam.HasValue;
                builder.OpenComponent<MudIconButton>(0);
                builder.AddAttribute(1, "Size", Size);
                builder.AddAttribute(2, "Icon", RateIcon);
                builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenModal));
                builder.AddAttribute(4, "Disabled", disabled);
                builder.AddAttribute(5, "Color", hasRating ? Color.Primary : Color.Default);
                builder.CloseComponent();
            }

            // This block is independent of IsNotRated, so with both scores and a comment set,
            // three controls render side by side.
            if (Review.Rating.HomeTeam.HasValue)
            {
                builder.OpenComponent<MudButton>(6);
                builder.AddAttribute(7, "Size", Size);
                builder.AddAttribute(8, "Color", Color.Primary);
                builder.AddAttribute(9, "Disabled", disabled);
                builder.AddAttribute(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenModal));
                builder.AddAttribute(11, "ChildContent", (RenderFragment)(content =>
                {
                    // The button text is the localized side prefix followed by the short score
                    // symbol, e.g. prefix plus "+" for Positive.
                    content.AddContent(12, _localizer["H"].Value);
                    content.AddContent(13, GetShortText(Review.Rating.HomeTeam));
                }));
                builder.CloseComponent();
            }

            if (Review.Rating.AwayTeam.HasValue)
            {
                builder.OpenComponent<MudButton>(14);
                builder.AddAttribute(15, "Size", Size);
                builder.AddAttribute(16, "Color", Color.Primary);
                builder.AddAttribute(17, "Disabled", disabled);
                builder.AddAttribute(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenModal));
                builder.AddAttribute(19, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(20, _localizer["A"].Value);
                    // Example: an AwayTeam of NegativeAdditional renders the localized A prefix
                    // followed by -(+A).
                    content.AddContent(21, GetShortText(Review.Rating.AwayTeam));
                }));
                builder.CloseComponent();
            }

            // Whitespace-only comments count as none, matching IsNotRated, so such a review still
            // shows the star button and no tooltip.
            if (!string.IsNullOrWhiteSpace(Review.Comment))
            {
                builder.OpenComponent<MudTooltip>(22);
                builder.AddAttribute(23, "Text", Review.Comment);
                builder.AddAttribute(24, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<MudIconButton>(25);
                    content.AddAttribute(26, "Size", Size);
                    content.AddAttribute(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenModal));
                    content.AddAttribute(28, "Disabled", disabled);
                    content.AddAttribute(29, "Color", Color.Primary);
                    content.AddAttribute(30, "Icon", CommentIcon);
                    content.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Only Negative, Neutral and Positive have full text. Any other value, including null, gives
        /// the prompt text.
        /// </summary>
        private string GetFullText(RatingScore? rating)
        {
            return rating switch
            {
                RatingScore.Negative => "Bad",
                RatingScore.Neutral => "Normal",
                RatingScore.Positive => "Good",
                _ => "Enter rating"
            };
        }

        private string GetShortText(RatingScore? rating)
        {
            // NegativeAdditional has a short form here but not in GetFullText. Null or any unlisted value
            // gives the prompt.
            return rating switch
            {
                RatingScore.NegativeAdditional => "-(+A)",
                RatingScore.Negative => "-",
                RatingScore.Neutral => "~",
                RatingScore.Positive => "+",
                _ => "Enter rating"
            };
        }

        public async Task InvokeReviewModal(ReviewModel review)
        {
            // The key must match a parameter name on RatingModalComponent, which receives the
            // copied review to edit.
            var parameters = new DialogParameters { { "Model", review } };
            // With BackdropClick false, clicking outside the dialog does not close it; the user
            // must use the close button or the dialog's own actions.
            var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true, BackdropClick = false};
            // Result completes only when the dialog closes, so this method waits for the user. The
            // localized title is passed as its string value.
            var dialog = await _dialogService.Show<RatingModalComponent>(_localizer["Review question"], parameters, options).Result;
            if (!dialog.Canceled)
            {
                // Data is cast directly, so the dialog must close with a ReviewModel or null; any
                // other type throws InvalidCastException here.
                var result = (ReviewModel)dialog.Data;
                // With no bound callback the edited review is discarded, and the component keeps
                // showing the old Model.
                if (ReviewChanged.HasDelegate)
                {
                    await ReviewChanged.InvokeAsync(result);
                }
            }
        }
    }
}
