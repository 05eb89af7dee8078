/*
 * Provides a content dialog that creates a new supplier or, when a supplier model is passed, edits
 * that one. The primary button handler requires matchcode and name and leaves the comment
 * optional. It saves through the supplier service and asks the supplier view model to reload. The
 * keep-open checkbox, shown only when adding, cancels the close after a save and clears the boxes
 * so another supplier can be entered.
 */
using Microsoft.Toolkit.Mvvm.Input;
using LightInject;


using QuadaRel.Core.Helpers;
using QuadaRel.Core.Models;
using QuadaRel.Core.Services;
using QuadaRel.ViewModels;
using CoreModels = QuadaRel.Core.Models;
using QuadaRel.Services;

using System;


using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace QuadaRel.Dialogs
{
    public sealed partial class AddSupplier : ContentDialog
    {
        /// <summary>
        /// Resolved from the IoC container when the dialog is constructed.
        /// </summary>
        private ISupplierService supplierService = IoC_Manager.ServiceContainer.GetInstance<ISupplierService>();
        private SupplierModel supplierModel;
        private SupplierViewModel supplierView;

        /// <summary>
        /// The model parameter has no default, so callers pass null to open the dialog in add mode.
        /// </summary>
        public AddSupplier(SupplierViewModel supplierView, SupplierModel supplierModel)
        {
            this.InitializeComponent();
            this.supplierView = supplierView;
            this.supplierModel = supplierModel;
            if ( supplierModel != null )
            {
                this.tb_Matchcode.Text = supplierModel.Matchcode;
                this.tb_Name.Text = supplierModel.Name;
                this.tb_Comment.Text = supplierModel.Comment;
                this.PrimaryButtonText = "Ändern";
                this.cb_FensterOffen.Visibility = Visibility.Collapsed;
            }
        }

        private void ContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            try
            {
                // Matchcode is checked before name, so only the first empty one is reported;
                // cancelling keeps the dialog open for correction.
                if (String.IsNullOrWhiteSpace(this.tb_Matchcode.Text))
                {
                    args.Cancel = true;
                    MessageDialog dlg = new MessageDialog("Das Feld Matchcode darf nicht leer sein.", "Fehler");
                    _ = dlg.ShowAsync();
                    return;
                }
                if (String.IsNullOrWhiteSpace(this.tb_Name.Text))
                {
                    args.Cancel = true;
                    MessageDialog dlg = new MessageDialog("Das Feld Name darf nicht leer sein.", "Fehler");
                    _ = dlg.ShowAsync();
                    return;
                }
                
                if ( supplierModel != null )
                {
                    supplierModel.Matchcode = this.tb_Matchcode.Text;
                    supplierModel.Name = this.tb_Name.Text;
                    supplierModel.Comment = this.tb_Comment.Text;
                    supplierService.UpdateSupplier(supplierModel);
                } else
                {
                    // This local shadows the field, leaving it null, so repeated saves with the
                    // keep-open box ticked each add a new supplier; no active flag is set here,
                    // unlike new members.
                    SupplierModel supplierModel = new SupplierModel()
                    {
                        Name = this.tb_Name.Text,
                        Matchcode = this.tb_Matchcode.Text,
                        Comment = this.tb_Comment.Text,
                    };
                    supplierService.NewSupplier(supplierModel);
                }
                // Not awaited; the reload runs on while the handler continues.
                supplierView.LoadDataAsync();

                // Keeps the dialog open after a successful save and empties the three boxes for
                // the next entry.
                if (this.cb_FensterOffen.IsChecked.GetValueOrDefault())
                {
                    args.Cancel = true;
                    this.tb_Name.Text = String.Empty;
                    this.tb_Matchcode.Text = String.Empty;
                    this.tb_Comment.Text = String.Empty;
                }

            } catch (Exception exc)
            {
                // args.Cancel is not set here, so unless it was already set the dialog closes
                // while the error, with the exception text, is shown.
                MessageDialog dlg = new MessageDialog($"Fehler beim erstellen des Eintrags: {exc}", "Fehler");

                _ = dlg.ShowAsync();
            }
        }

        /// <summary>
        /// Empty; the secondary button closes the dialog without saving.
        /// </summary>
        private void ContentDialog_SecondaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {

        }
    }
}
