/*
 * Shows previously given answers in a dialog and passes a chosen set back to the parent through
 * OnApplyAnswer. Load fetches the answers from the Service parameter the first time either the
 * tooltip's visibility changes or the dialog opens, and keeps them in _previousAnswers for later
 * opens. Toggle switches between Open and Close, and each sets its flags and calls StateHasChanged
 * itself because their work can finish after the event's own render.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Reporting.Queries;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Client.Services;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using MediatR;
using Microsoft.JSInterop;
using Welvevex.Matchreporting.Forms.FieldSets;
using Blazored.LocalStorage;

namespace Welvevex.Matchreporting.Client.Shared.Reports
{
    public partial class PreviousAnswersComponent
    {
        [Inject]
        private IStringLocalizer<PreviousAnswersComponent> _localizer { get; set; }

        [Inject]
        private PageHistoryManager _pageHistory { get; set; }

        [Inject]
        private IJSRuntime _jsRuntime { get; set; }

        [Inject]
        private ILocalStorageService _localStorage { get; set; }

        [Inject]
        private ClientPreferenceManager _clientPreferenceManager { get; set; }

        [Inject]
        private HttpClient _httpClient { get; set; }

        [Inject]
        private IDialogService _dialogService { get; set; }

        [Inject]
        private ISnackbar _snackBar { get; set; }

        [Inject]
        private IAuthorizationService _authorizationService { get; set; }

        [Inject]
        private NavigationManager _navigationManager { get; set; }

        [Inject]
        private IFileStorageManager _fileManager { get; set; }

        [Inject]
        private IMediator _mediator { get; set; }

        /// <summary>
        /// Must be set before Load runs, since Load calls LoadPreviousAnswers on it without a null
        /// check.
        /// </summary>
        [Parameter]
        public IQuestionService Service { get; set; }

        [Parameter]
        public EventCallback<IEnumerable<AnswerResponseItem>> OnApplyAnswer { get; set; }

        /// <summary>
        /// Being async void, the caller gets no task and resumes at the first await, so failures in
        /// the parent's callback cannot be awaited by it.
        /// </summary>
        private async void ApplyAnswer(IEnumerable<AnswerResponseItem> answers)
        {
            // The dialog closes, and that render runs, before the parent replaces its rows: that can
            // take this component (and its inline dialog) out of the parent's render, after which
            // nothing would close the dialog.
            Close();
            await Task.Yield();
            await OnApplyAnswer.InvokeAsync(answers);
        }

        private bool _isDialogOpen;
        private bool _isToolTipVisible;
        private DialogOptions _dialogOptions = new() { MaxWidth = MaxWidth.ExtraExtraLarge };
        /// <summary>
        /// Starts true and is cleared only after Load has stored the answers.
        /// </summary>
        private bool _isLoading { get; set; } = true;

        /// <summary>
        /// Null means not yet loaded; no code here resets it, so the first result is reused for the
        /// component's lifetime.
        /// </summary>
        private IEnumerable<PreviousAnswerResponseItem> _previousAnswers;

        /// <summary>
        /// Any visibility change, shown or hidden, triggers a load, so the answers can already be
        /// fetched before the dialog is opened.
        /// </summary>
        private async void OnTooltipVisibilityChanged(bool visibility)
        {
            _isToolTipVisible = visibility;
            await Load();
        }

        public void Toggle()
        {
            if (_isDialogOpen)
            {
                Close();
            }
            else
            {
                Open();
            }
        }

        public async void Open()
        {
            await Load();

            _isDialogOpen = true;
            // The render after the click has run before the load finished.
            StateHasChanged();
        }

        public void Close()
        {
            _isDialogOpen = false;
            // Resetting the tooltip flag here means both dialog and tooltip start hidden on the
            // next open.
            _isToolTipVisible = false;

            StateHasChanged();
        }

        private async Task Load()
        {
            // Example: a tooltip hover fetches and stores the list; a later Open finds it set and
            // returns at once, so no second request is made.
            if (_previousAnswers is null)
            {
                _isLoading = true;

                _previousAnswers = await Service.LoadPreviousAnswers();

                _isLoading = false;

                StateHasChanged();
            }
        }
    }
}
