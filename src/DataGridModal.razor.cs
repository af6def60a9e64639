using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Primitives;
using System;
using System.Threading.Tasks;

namespace Privivan.Blazor.Components
{
    public partial class DataGridModal<T> where T : class
    {
        [CascadingParameter] private DataGrid<T> Datagrid { get; set; }
       
        private bool _isVisible = false;
        
        [Parameter]
        public EventCallback OnFilterChanged { get; set; }

        protected override Task OnInitializedAsync()
        {
            // Pour ne pas avoir à créer un filtre à chaque fois dans le code définissant le DATAgrid on en cré un par défaut qui permet directement de cliquer sur le bouton plus
            if (Datagrid.FilterRules.Count == 0)
            {
                HandlePlusButtonClick();
            }
            return base.OnInitializedAsync();
        }
        public void Show()
        {
            // Annuler drops every rule: the blank one is given again.
            if (Datagrid.FilterRules.Count == 0)
            {
                HandlePlusButtonClick();
            }
            _isVisible = true;
            StateHasChanged();
        }

        private void HandlePlusButtonClick()
        {
            // The new rule becomes the last one. The markup shows the plus button only on the last
            // rule, once it is valid, and puts "ET" before every earlier rule.
            Datagrid.FilterRules.Add(new FilterRule<T>());
        }

        private async Task HandleValidationClick()
        {
            // The modal closes only after the callback has finished. With no subscriber,
            // validating just hides it.
            if (OnFilterChanged.HasDelegate)
            {
                await OnFilterChanged.InvokeAsync();
            }

            _isVisible = false;
        }

        private void HandleCancelClick()
        {
            // Cancel drops every rule, the default one included, and does not raise
            // OnFilterChanged.
            _isVisible = false;
            Datagrid.FilterRules.Clear();
        }

        /// <summary>
        /// Lets the grid redraw the modal after it changes FilterRules itself.
        /// </summary>
        public void Refresh()
        {
            StateHasChanged();
        }

    }
}
