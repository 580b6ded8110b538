/*
 * Renders a predicate model as a tree whose nodes all start expanded, and reports clicks to the
 * parent. Items wraps the root Model in one node that ToNode builds recursively. Items is rebuilt
 * on each read, so the tree follows the current Model. GetFieldLabel looks up field labels in the
 * Question parameter, and OnPredicateClicked forwards a clicked predicate through the
 * PredicateClicked callback.
 */
using System.Net.Http;
using Blazored.LocalStorage;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Welvevex.Matchreporting.Client.Extensions;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Web;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Predicates;
using System.Collections.Generic;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Fields;
using System.Linq;
using System;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Templates
{
    public partial class PredicatesView : ComponentBase
    {
        private const string PredicateIcon = Icons.Material.Filled.Functions;

        [Inject] private IStringLocalizer<PredicatesView> _localizer { get; set; }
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
        /// Root of the tree. A null Model hits the discard case in ToNode and yields one childless
        /// node with a null Value.
        /// </summary>
        [Parameter] public PredicateModel Model { get; set; }
        /// <summary>
        /// Must hold a field for every id passed to GetFieldLabel, since First throws when no field
        /// matches.
        /// </summary>
        [Parameter] public QuestionModel Question { get; set; }
        [Parameter] public EventCallback<PredicateModel> PredicateClicked { get; set; }

        private IReadOnlyCollection<TreeItemData<PredicateModel>> Items => new List<TreeItemData<PredicateModel>> { ToNode(Model) };

        /// <summary>
        /// A node with the predicate's children below it: the members of All and Any, and the one
        /// predicate of Not once it has one.
        /// </summary>
        private static TreeItemData<PredicateModel> ToNode(PredicateModel predicate)
        {
            // A Not with no predicate yet falls to the empty case and shows as a leaf. For
            // example, All{A, Not{B}} gives an All node with children A and Not, and the Not node
            // gets child B.
            IEnumerable<PredicateModel> children = predicate switch
            {
                AllModel all => all.Predicates,
                AnyModel any => any.Predicates,
                NotModel { Predicate: not null } not => new[] { not.Predicate },
                _ => Enumerable.Empty<PredicateModel>()
            };
            // Each child is converted by the same method, so nesting of any depth becomes nested
            // nodes, all marked expanded.
            return new TreeItemData<PredicateModel> { Value = predicate, Expanded = true, Children = children.Select(ToNode).ToList() };
        }

        private string GetFieldLabel(Guid fieldId)
        {
            // A field whose Label is null shows the localized "No label" text instead.
            return Question.Fields.First(p => p.FieldId == fieldId).Label ?? _localizer["No label"];
        }

        private void OnPredicateClicked(PredicateModel predicate)
        {
            // With no handler bound, invoking the callback does nothing.
            PredicateClicked.InvokeAsync(predicate);
        }
    }
}
