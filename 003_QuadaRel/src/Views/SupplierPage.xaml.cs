/*
 * Lists the suppliers and opens AddSupplier, with null for a new supplier or with the
 * double-tapped row for editing. Deleting asks for confirmation first, then deletes each selected
 * supplier through the supplier service and drops it from the view model's list without a reload.
 * Failures show a dialog with the exception.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.UI.Popups;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

using LightInject;

using QuadaRel.Core.Helpers;
using QuadaRel.Core.Models;
using QuadaRel.Core.Services;
using QuadaRel.Dialogs;
using QuadaRel.Helpers;
using QuadaRel.ViewModels;

namespace QuadaRel.Views
{
    public sealed partial class SupplierPage : Page
    {
        public SupplierViewModel ViewModel { get; } = new SupplierViewModel();
        private ISupplierService supplierService = IoC_Manager.ServiceContainer.GetInstance<ISupplierService>();

        public SupplierPage()
        {
            this.InitializeComponent();
        }

        protected override async void OnNavigatedTo(Windows.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // The list loads on each navigation to the page, using the view model's current
            // SearchText.
            await ViewModel.LoadDataAsync();
        }

        public async Task BtnNew_Click()
        {
            await new AddSupplier(ViewModel, null).ShowAsync();
        }

        private void DataGridA_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
        {
            try
            {
                // A tap on anything not bound to a SupplierModel fails this cast and is caught
                // below. The dialog is started without being awaited, so the handler returns at
                // once.
                var item = (SupplierModel)((Windows.UI.Xaml.FrameworkElement)e.OriginalSource).DataContext;
                _ = new AddSupplier(ViewModel, item).ShowAsync();
            }
            catch (Exception ex)
            {
                _ = new MessageDialog($"Fehler beim editieren des Eintrags: {ex}", "Fehler").ShowAsync();
            }
        }

        public async Task DeleteButton_Click()
        {
            try
            {
                if (!await Confirm.DeleteAsync("Möchten Sie die Lieferanten wirklich löschen?")) return;
                // The selection is copied first, since removing rows from Source changes the
                // grid's selection during the loop.
                foreach (var item in DataGridA.SelectedItems.Cast<SupplierModel>().ToList())
                {
                    supplierService.DeleteSupplier(item);
                    // The row leaves the list right after its deletion, with no reload.
                    ViewModel.Source.Remove(item);
                }
            }
            catch (Exception ex)
            {
                await new MessageDialog($"Fehler beim Löschen: {ex}", "Fehler").ShowAsync();
            }
        }
    }
}
