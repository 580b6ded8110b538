/*
 * Lets a user attach files to a report answer. Stored file descriptors are loaded into a local
 * list when the component initializes. Newly picked files are checked for count and size, then
 * uploaded one after another to a SAS URI obtained from Service. Each success is added to the
 * list, and the list is written back to the field value as an array. Deleting a file works the
 * same way, and a separate list tracks uploads that are still running so the UI can show their
 * progress.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Welvevex.Matchreporting.Application.Features.Reporting.Commands;
using Welvevex.Matchreporting.Application.Features.Reporting.Models.Answers;
using Welvevex.Matchreporting.Client.Infrastructure.Exceptions;
using Welvevex.Matchreporting.Client.Infrastructure.Extensions;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Forms.Fields;
using MudBlazor;
using System.Collections.ObjectModel;
using Microsoft.AspNetCore.Components.Forms;
using System.Net.Http;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Blazored.LocalStorage;

namespace Welvevex.Matchreporting.Client.Shared.Reports.Fields;

public partial class FileInputField
{
    [Inject]
    private IStringLocalizer<FileInputField> _localizer { get; set; }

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

    [Parameter]
    public Forms.Fields.FileField Field { get; set; }

    [CascadingParameter(Name = "ReportId")]
    public Guid ReportId { get; set; }

    /// <summary>
    /// An entry is added before its upload starts and removed in the finally block, so this holds
    /// only uploads still in flight.
    /// </summary>
    private ObservableCollection<UploadProgress> _uploadsInProgress = new();

    /// <summary>
    /// Every change to this list is followed by SetValue with an array copy, so the field value
    /// matches what is shown.
    /// </summary>
    private ObservableCollection<FileDescriptorModel> _fileDescriptors = new();

    private string _fileId;

    private string _allowedMimeTypesAsString;

    private DialogOptions _dialogOptions = new DialogOptions { MaxWidth = MaxWidth.Small, CloseOnEscapeKey = true, Position = DialogPosition.Center };

    private bool _isFileViewerOpen = false;

    protected override Guid FieldId => Field.FieldId;

    protected override object DefaultValue => new FileDescriptorModel[] { };

    /// <summary>No callback where the field is read-only, so the viewer offers no Delete there.</summary>
    private EventCallback<FileDescriptorModel> DeleteCallback
        => IsFieldDisabled() ? default : EventCallback.Factory.Create<FileDescriptorModel>(this, OnDeleteClicked);

    private void OnDeleteClicked(FileDescriptorModel fileDescriptorModel)
    {
        // Removal is by equality with the model the viewer passed back, and the shorter array then
        // replaces the stored value.
        _fileDescriptors.Remove(fileDescriptorModel);
        SetValue(_fileDescriptors.ToArray());
    }

    protected override async Task OnInitializedAsync()
    {
        _fileId = Guid.NewGuid().ToString();
        // A list such as "image/png" and "video/mp4" becomes "image/png, video/mp4".
        _allowedMimeTypesAsString = string.Join(", ", Field.AllowedMimeTypes);

        // Seeding from the stored value lets later uploads and deletes build on the files already
        // saved.
        foreach (var fileDescriptorModel in GetValue<IEnumerable<FileDescriptorModel>>())
        {
            _fileDescriptors.Add(fileDescriptorModel);
        }

        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Each file is awaited before the next one starts, so uploads run in selection order.
    /// UploadFileAsync catches its own exceptions because an async void handler has no caller to
    /// rethrow to.
    /// </summary>
    private async void OnFile_Changed(InputFileChangeEventArgs args)
    {
        IReadOnlyList<IBrowserFile> files;
        try
        {
            // GetMultipleFiles throws when more files are picked than allowed. With no limit set,
            // the limit is 100. If the limit is 5 and 6 files are picked, an error is shown and
            // none of them is uploaded.
            files = args.GetMultipleFiles(Field.MaxAllowedFiles.GetValueOrDefault(100));
        }
        catch (InvalidOperationException)
        {
            _snackBar.Add(string.Format(_localizer["At most {0} files can be attached at once."], Field.MaxAllowedFiles.GetValueOrDefault(100)), Severity.Error);
            return;
        }
        foreach (var file in files)
        {
            // Only the oversized file is skipped; the rest of the selection still uploads.
            if (file.Size > GetMaxAllowedFileSize(file))
            {
                _snackBar.Add(string.Format(_localizer["File {0} exeeds maximum allowed file size. Maximum allowed file size is {1}."], file.Name,
                    GetMaxAllowedFileSize(file).ConvertSizeToReadableString()), Severity.Error);
                continue;
            }

            var fileDescriptor = await UploadFileAsync(file);
            if (fileDescriptor != null)
            {
                _fileDescriptors.Add(fileDescriptor);
                // The value is saved after each success, so earlier files stay attached even if a
                // later one fails.
                SetValue(_fileDescriptors.ToArray());
            }
        }
    }

    private long GetMaxAllowedFileSize(IBrowserFile file)
    {
        // A content type containing "video", such as "video/mp4", gets the video limit. Any other
        // type, including an empty one, gets the general limit.
        if (file.ContentType.Contains("video")) return Field.MaxAllowedFileSizeVideos;
        return Field.MaxAllowedFileSize;
    }

    private async Task<FileDescriptorModel> UploadFileAsync(IBrowserFile browserFile, CancellationToken cancellationToken = default)
    {
        // Success stays null while the upload runs and becomes true or false when it ends.
        var uploadProgress = new UploadProgress { File = browserFile, Progress = 0d, Success = null };
        try
        {
            _uploadsInProgress.Add(uploadProgress);

            // Renders first so the new entry appears before the SAS request starts.
            StateHasChanged();

            var createSasResponse = await Service.CreateUploadSAS(Field, browserFile, cancellationToken);

            var metadataDictionary = createSasResponse.GetStorageMetadata();

            var fileDescriptor = createSasResponse.CreateFileDescriptor();

            // Called on each progress report; it updates the entry and rerenders so the progress
            // display moves.
            Action<double> progress = (double progress) =>
             {
                 uploadProgress.Progress = progress;
                 StateHasChanged();

             };

            // The size limit is passed on so the upload manager can enforce it as well.
            await _fileManager.UploadAsync(new Uri(createSasResponse.UriWithSAS), browserFile, GetMaxAllowedFileSize(browserFile), metadataDictionary, progress, cancellationToken);

            uploadProgress.Success = true;
            return fileDescriptor;
        }
        catch (Exception ex)
        {
            // Any failure (the SAS refused, the storage unreachable, the file unreadable) ends
            // this upload with a message; the handler is async void, so nothing may escape.
            Console.WriteLine("Error file " + browserFile.Name + " not uploaded. " + ex.Message);
            uploadProgress.Success = false;
            _snackBar.Add(string.Format(_localizer["File {0} was not uploaded. {1}"], browserFile.Name, ex.Message), Severity.Error);
        }
        finally
        {
            // A finished upload, failed or not, is no longer listed as uploading.
            _uploadsInProgress.Remove(uploadProgress);
            StateHasChanged();
        }

        // Reached only after a failure; the caller skips null.
        return null;
    }


    /// <summary>
    /// Holds one upload's state for display: the file, how far it has got, and a tri-state result.
    /// </summary>
    public class UploadProgress
    {
        public IBrowserFile File { get; set; }
        public double Progress { get; set; }
        public bool? Success { get; set; }
    }
}
