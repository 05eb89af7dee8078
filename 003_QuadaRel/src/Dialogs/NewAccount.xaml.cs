/*
 * Backs a content dialog that creates a new account or edits an existing one through the account
 * service resolved from the IoC container. When an AccountModel is passed in, its values fill the
 * fields, the account number field is locked and the primary button is relabelled. Otherwise a new
 * model is built from the three text boxes. The primary button handler checks that all three
 * fields are non-blank, writes the change through the service, and then has the view model reload
 * its list.
 */
using System;

using QuadaRel.Core.Helpers;
using QuadaRel.Core.Models;
using QuadaRel.Core.Services;
using QuadaRel.ViewModels;

using LightInject;

using Windows.UI.Popups;
using Windows.UI.Xaml.Controls;

namespace QuadaRel.Dialogs
{
    public sealed partial class NewAccount : ContentDialog
    {
        /// <summary>
        /// The service is resolved when the dialog object is created, because field initializers
        /// run before the constructor body.
        /// </summary>
        private IAccountService accountService = IoC_Manager.ServiceContainer.GetInstance<IAccountService>();
        private AccountModel accountmodel;
        private KontenplanViewModel kontenplanViewModel;

        public NewAccount(KontenplanViewModel kontenplanViewModel, AccountModel accountModel = null)
        {
            this.InitializeComponent();
            this.kontenplanViewModel = kontenplanViewModel;
            accountmodel = accountModel;
            if (accountModel != null)
            {
                this.tb_Konto.Text = accountModel.Account;
                this.tb_Kontoname.Text = accountModel.Description;
                this.tb_Steuerkonto.Text = accountModel.TaxAccount;
                // With the number field disabled, edit mode writes back the same Account value the
                // model already had.
                this.tb_Konto.IsEnabled = false;
                this.PrimaryButtonText = "Ändern";
            }
        }

        private void ContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            try
            {
                // The checks run in field order and stop at the first blank field. Setting
                // args.Cancel keeps the dialog open, and the message box is started without
                // awaiting it because this handler is synchronous.
                if (String.IsNullOrWhiteSpace(this.tb_Konto.Text))
                {
                    args.Cancel = true;
                    var assignExistingFileDialog = new MessageDialog("Das Feld Konto darf nicht leer sein.", "Fehler");
                    _ = assignExistingFileDialog.ShowAsync();
                    return;
                }
                else if (String.IsNullOrWhiteSpace(this.tb_Kontoname.Text))
                {
                    args.Cancel = true;
                    var assignExistingFileDialog = new MessageDialog("Das Feld Name darf nicht leer sein.", "Fehler");
                    _ = assignExistingFileDialog.ShowAsync();
                    return;
                }
                else if (String.IsNullOrWhiteSpace(this.tb_Steuerkonto.Text))
                {
                    args.Cancel = true;
                    var assignExistingFileDialog = new MessageDialog("Das Feld Steuerkonto darf nicht leer sein.", "Fehler");
                    _ = assignExistingFileDialog.ShowAsync();
                    return;
                }
                // The caller's instance is changed in place before UpdateAccount runs; if the update
                // throws, the list is reloaded from the database.
                if (accountmodel != null)
                {
                    accountmodel.Account = this.tb_Konto.Text;
                    accountmodel.Description = this.tb_Kontoname.Text;
                    accountmodel.TaxAccount = this.tb_Steuerkonto.Text;
                    this.accountService.UpdateAccount(accountmodel);
                }
                else
                {
                    AccountModel account = new AccountModel()
                    {
                        Account = this.tb_Konto.Text,
                        TaxAccount = this.tb_Steuerkonto.Text,
                        Description = this.tb_Kontoname.Text
                    };
                    this.accountService.NewAccount(account);
                }
                // The reload is started but not awaited, so the dialog closes without waiting for
                // the list to refresh.
                this.kontenplanViewModel.LoadDataAsync();
            }
            catch (Exception ex)
            {
                // The dialog stays open after an error, so the input can be corrected or dropped.
                args.Cancel = true;
                this.kontenplanViewModel.LoadDataAsync();
                // Interpolating ex calls its ToString, so the message shows the exception type,
                // message and stack trace.
                var dialog = new MessageDialog($"Fehler beim erstellen des Eintrags: {ex}", "Fehler");
                _ = dialog.ShowAsync();
            }
        }

        private void ContentDialog_SecondaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {

        }
    }
}
