using System;
using System.Net.Http;
using Blazored.FluentValidation;
using Blazored.LocalStorage;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Commands;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Automations
{
    public partial class AddPersonalAccessModal
    {
        [Inject] private IStringLocalizer<AddPersonalAccessModal> _localizer { get; set; }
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
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }
        [Parameter] public GiveAccessToPersonCommand Model { get; set; } = new();

        /// <summary>
        /// Unique per dialog instance. The Confirm button sits outside the EditForm and submits it
        /// through its form attribute, so two open dialogs cannot submit each other's form.
        /// </summary>
        private string FormId = Guid.NewGuid().ToString();
        private EditContext _context;
        private bool _isValid;

        protected override void OnInitialized()
        {
            // Wraps the same Model instance the form binds to, so edits made in the fields are
            // visible through this context.
            _context = new(Model);
            // Runs once up front so _isValid holds a value before the user changes any field.
            Validate();
            _context.OnFieldChanged += (sender, args) => Validate();
        }

        /// <summary>
        /// Re-renders after validating: a field reports its change after its ValueChanged has already
        /// re-rendered the dialog, so the Confirm state would otherwise lag one edit behind.
        /// </summary>
        private void Validate()
        {
            _isValid = _context.Validate();
            StateHasChanged();
        }

        /// <summary>
        /// The validator attaches to the EditContext while the form first renders, so the up-front
        /// validation in OnInitialized finds no rules; this one sets the Confirm state and messages.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                Validate();
            }
        }

        /// <summary>
        /// Called only from OnValidSubmit, so the form's validation has passed by the time this
        /// runs.
        /// </summary>
        private void Submit()
        {
            // Hands back the caller's own Model instance.
            MudDialog.Close(DialogResult.Ok(Model));
        }

        /// <summary>
        /// The bindings write straight into Model, so the caller's object keeps any edits even
        /// after a cancel.
        /// </summary>
        private void Cancel()
        {
            MudDialog.Cancel();
        }
    }
}
