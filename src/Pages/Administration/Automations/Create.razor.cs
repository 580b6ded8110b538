/*
 * Creates an automation from a page form: a CreateAutomationCommand with a 14-day publish default
 * is bound to an EditContext, and each field change recomputes the validity and modified flags,
 * the combined snapshot error text and the render. The snapshot and offset pickers write values
 * straight into the model, then notify the EditContext so the same handler runs as for a typed
 * edit. The due-date toggle clears whichever of the fixed date or match offset is switched off.
 * Saving sends the command through MediatR and navigates to the new automation when PublishResult
 * returns true.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Commands;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Queries;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Client.Extensions;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Client.Shared;
using Welvevex.Matchreporting.Client.Shared.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Welvevex.Matchreporting.Client.Pages.Administration.Automations
{
    [Route("/administration/automations/create")]
    public partial class Create
    {
        [Inject] private IStringLocalizer<Create> _localizer { get; set; }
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
        [Inject] private MediatR.IMediator _mediator { get; set; } = default!;


        private EditContext _editContext;
        private bool _enableOffset = true;

        /// <summary>
        /// The EditContext is built around this instance, so assigning a new command after
        /// initialization would leave validation tracking the old object.
        /// </summary>
        public CreateAutomationCommand Model;

        private SnapshotResponseItem _selectedSnapshot;

        protected override void OnInitialized()
        {
            this.Model = new CreateAutomationCommand()
            {
                PublishDaysBeforeDueDate = 14
            };

            _editContext = new EditContext(Model);
            this._editContext.OnFieldChanged += (s, e) =>
            {
                // Validate checks the whole model, not just the changed field, so _isValid
                // reflects every rule after any single edit.
                _isValid = this._editContext.Validate();
                _isModified = this._editContext.IsModified();
                UpdateErrorMessagesForSnapshot();
                // A field reports its change after its ValueChanged has re-rendered the page.
                StateHasChanged();
            };
            // The result is discarded, so _isValid stays false until the first field change runs
            // the handler.
            this._editContext.Validate();

            base.OnInitialized();
        }

        private IEnumerable<string> _snapshotErrors = Array.Empty<string>();

        /// <summary>
        /// TemplateId and Version are chosen together through one snapshot control, so their
        /// messages are merged; if both are missing, FormatSnapshotErrors shows the two messages
        /// joined by a space.
        /// </summary>
        private void UpdateErrorMessagesForSnapshot()
        {
            var templateIdErrors = this._editContext.GetValidationMessages(() => Model.TemplateId);
            var versionErrors = this._editContext.GetValidationMessages(() => Model.Version);

            var list = new List<string>();
            list.AddRange(templateIdErrors);
            list.AddRange(versionErrors);

            _snapshotErrors = list.ToArray();
        }

        private string FormatSnapshotErrors => string.Join(" ", _snapshotErrors);

        private async Task SaveAsync()
        {
            var result = await this._mediator.Send(this.Model);

            if (_snackBar.PublishResult(result))
            {
                // result.Data is used as the route segment of the new automation's page.
                _navigationManager.NavigateTo($"/administration/automations/{result.Data}");
            }
        }

        #region Modals

        private bool _isValid;
        private bool _isModified;

        private async Task InvokeSnapshotPicker()
        {
            var selectedSnapshot = await _dialogService.InvokeSnapshotPicker();

            if (selectedSnapshot is not null)
            {
                Model.TemplateId = selectedSnapshot.TemplateId;
                Model.Version = selectedSnapshot.Version;

                // A name the user already typed is kept; the snapshot title only fills a blank
                // name.
                if (string.IsNullOrWhiteSpace(Model.Name))
                {
                    Model.Name = selectedSnapshot.Title;
                }

                _selectedSnapshot = selectedSnapshot;
                // The picker sets the model directly; this re-runs validation and the snapshot
                // error text as a field edit would.
                _editContext.NotifyFieldChanged(FieldIdentifier.Create(() => Model.TemplateId));
            }
        }

        private async Task InvokeOffsetPickerModal()
        {
            var result = await _dialogService.InvokeOffsetPickerModal(DateTime.UtcNow, true);

            // A null result leaves the current offset as it is.
            if (result is not null)
            {
                Model.SyncDueDateFromMatchWithOffset = result;
                _editContext.NotifyFieldChanged(FieldIdentifier.Create(() => Model.SyncDueDateFromMatchWithOffset));
            }
        }

        private void DueDateOptionsChanged(bool enableOffset)
        {
            // Only one due-date mode is kept on the model: turning the offset on drops the fixed
            // date, turning it off drops the offset.
            if (enableOffset)
            {
                // Set FixedDueDateUTC here to null
                Model.FixedDueDateUTC = null;
            }
            else
            {
                // Set SyncDueDateFromMatchWithOffset to null
                Model.SyncDueDateFromMatchWithOffset = null;
            }

            _enableOffset = enableOffset;
            // FixedDueDateUTC is notified in both branches; since validation covers the whole
            // model, this re-runs the checks for whichever field was cleared.
            _editContext.NotifyFieldChanged(FieldIdentifier.Create(() => Model.FixedDueDateUTC));
        }
        #endregion
    }
}
