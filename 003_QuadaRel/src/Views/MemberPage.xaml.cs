/*
 * Lists the members and opens AddMemberDialog, either empty for a new member or with a
 * double-tapped row for editing. Deleting asks for confirmation first, then deletes each selected
 * member through the member service and removes it from the view model's list instead of
 * reloading. Failures are shown as a dialog with the exception.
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
    public sealed partial class MemberPage : Page
    {
        public MemberViewModel ViewModel { get; } = new MemberViewModel();
        private IMemberService memberService = IoC_Manager.ServiceContainer.GetInstance<IMemberService>();

        public MemberPage()
        {
            this.InitializeComponent();
        }

        protected override async void OnNavigatedTo(Windows.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // The list reloads on each navigation to the page.
            await ViewModel.LoadDataAsync();
        }

        public async Task BtnNew_Click()
        {
            await new AddMemberDialog(ViewModel).ShowAsync();
        }

        private void DataGridA_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
        {
            try
            {
                // Anything tapped that is not bound to a MemberModel fails this cast and ends in
                // the catch. The dialog's task is discarded, so the handler does not wait for it.
                var member = (MemberModel)((Windows.UI.Xaml.FrameworkElement)e.OriginalSource).DataContext;
                _ = new AddMemberDialog(ViewModel, member).ShowAsync();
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
                if (!await Confirm.DeleteAsync("Möchten Sie die Mitglieder wirklich löschen?")) return;
                // The selection is copied first, since removing rows from Source changes the
                // grid's selection during the loop.
                foreach (var member in DataGridA.SelectedItems.Cast<MemberModel>().ToList())
                {
                    memberService.DeleteMember(member);
                    // The row leaves the list right after its deletion, with no reload.
                    ViewModel.Source.Remove(member);
                }
            }
            catch (Exception ex)
            {
                await new MessageDialog($"Fehler beim Löschen: {ex}", "Fehler").ShowAsync();
            }
        }
    }
}
